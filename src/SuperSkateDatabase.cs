using System;
using System.Collections.Generic;
using RestKit;
using UnityEngine;

/// <summary>
/// Holds word lists per difficulty tier; the order within a tier is set by ShuffleWords.
/// </summary>
public class SuperSkateDatabase
{
    private int wordIndex;

    public List<List<string>> Words;

    public SuperSkateDatabase()
    {
        
        List<List<string>> easy = new List<List<string>>()
        {
            new List<string>
            {
                "BABY",
                "PANDA",
                "DALNOREX",
                "NICE",
                "PEACH",
                "FLIGHT",
                "BRIGHT",
                "PEAR",
                "ORANGE",
                "STAR",
                "SUPERSKATER",
                "APPLE",
                "BANANA",
                "WORD",
                "LOOK",
                "SPEED",
                "GRAPE",
                "LIKE",
                "LOVEYOU",
                "SPORTS",
                "SKYLINE",
                "MUSIC"
            },
            new List<string>
            {
                "FLIP",
                "SKATE",
                "COOL",
                "CRAZY",
                "SPRING",
                "SUMMER",
                "FALL",
                "BOARD",
                "WINTER",
                "HOBBY",
                "NIGHT",
                "MONDY",
                "TUESDAY",
                "FOOD",
                "BOOK",
                "FRIDAY",
                "SATURDAY",
                "SUNDAY",
                "BEAUTIFUL",
                "KING",
                "PERFECT",
                "GOOD",
                "MOVE",
                "HIGH"
            }
        };
        Words = easy;
    }
    /// <summary>
    /// The same seed gives the same order only while the list contents match, since each comparison
    /// draws from the seeded generator.
    /// </summary>
    public void ShuffleWords(int seed)
    {
        System.Random rnd = new System.Random(seed);
        for (var i = 0; i < Words.Count; i++)
        {
            // The random comparer is inconsistent, so the result is a scramble rather than a
            // uniform shuffle.
            Words[i].Sort((x, y) => {
                if (rnd.NextDouble() < 0.5) {
                    return -1;
                }
                else {
                    return 1;
                }
            });            
        }

        // Resets the cursor; the first GetNextWord returns index 1, because the cursor is
        // incremented before use.
        wordIndex = 0;
    }

    /// <summary>
    /// Out-of-range tiers are clamped, for example tier 5 becomes tier 1. One cursor is shared by
    /// all tiers, so calls on different tiers advance each other.
    /// </summary>
    public string GetNextWord(int tier)
    {
        tier = Mathf.Clamp(tier, 0, Words.Count-1);
        return Words[tier][++wordIndex % Words[tier].Count];
    }
}
