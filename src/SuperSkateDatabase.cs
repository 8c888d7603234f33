/*
 * Keeps two tiers of uppercase words and hands them out one at a time. ShuffleWords reorders every
 * tier from a seed and resets a single read position; GetNextWord advances that position and wraps
 * it within the requested tier.
 */
using System;
using System.Collections.Generic;
using RestKit;
using UnityEngine;

public class SuperSkateDatabase
{
    private int wordIndex;

    /// <summary>
    /// Index 0 holds 22 words and index 1 holds 24; the outer index is the tier passed to
    /// GetNextWord.
    /// </summary>
    public List<List<string>> Words;

    public SuperSkateDatabase()
    {
        
        Words = new List<List<string>>()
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
    }
    /// <summary>
    /// The same seed gives the same order while the list contents match.
    /// </summary>
    public void ShuffleWords(int seed)
    {
        System.Random rnd = new System.Random(seed);
        for (var i = 0; i < Words.Count; i++)
        {
            // A sort with a random comparer throws on this runtime, so the tier is shuffled in place.
            List<string> words = Words[i];
            // Walks from the last index down to 1, swapping each slot with a random index from 0
            // up to and including itself.
            for (int j = words.Count - 1; j > 0; j--)
            {
                int k = rnd.Next(j + 1);
                string word = words[j];
                words[j] = words[k];
                words[k] = word;
            }
        }

        wordIndex = 0;
    }

    public string GetNextWord(int tier)
    {
        // Out-of-range tiers are clamped, so 5 reads tier 1 and -3 reads tier 0.
        tier = Mathf.Clamp(tier, 0, Words.Count-1);
        // The position is shared by both tiers and is incremented before use. For example, right
        // after a shuffle, tier 1 first returns index 1, and the 24th call returns index 24 % 24 =
        // 0.
        return Words[tier][++wordIndex % Words[tier].Count];
    }
}
