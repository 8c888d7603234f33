/*
 * Shows the current character's name in upper case along with its rank progress. UpdateBar asks
 * the character for its rank from the director's rank database, and UpdateLevel writes the next
 * rank number and sets the medal bar's slot count and progress.
 */
using UnityEngine;
using System;

public class RankBar : MonoBehaviour
{
    public UILabel nextRankLabel;
    public SlotProgressBar medals;
    public UILabel titleLabel;

    public void UpdateBar(Game game)
    {
        titleLabel.text = game.Director.UserSettings.Characters.Current.Definition.NameCN.ToUpper();
        RankDatabase.Result rankResult = game.Director.UserSettings.Characters.Current.GetRank(game.Director.rankDatabase);
        UpdateLevel(rankResult.rank, rankResult.nextRank, rankResult.medalsInRank, rankResult.medalsAcross);
    }

    void UpdateLevel(int rank, int nextRank, int medalsCount, int medalProgress)
    {
        nextRankLabel.text = string.Format("{0}", nextRank);
        // medalsInRank becomes the number of slots and medalsAcross the filled progress.
        medals.SlotCount = medalsCount;
        medals.Progress = medalProgress;
    }
}
