/*
 * Shows the end-of-competition result and then hands the prize to a gear box view. Show labels the
 * placement, toggles the tournament or league layout, restarts the confetti and lights one medal.
 * It also fires the tournament win event for first place, resets the matching participation
 * rewards and saves user settings. ClaimClicked sets Finished, pops this overlay and pushes a
 * GearBoxView set up from the stored prize.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TournamentEndedView : View, IGameView {
    public enum GameMode {
        Tournament,
        League
    }

    public UILabel placementLabel;
    public ParticleSystem confetti;
    public GameObject[] medals;
    public GameObject tournamentPivot;
    public GameObject leaguePivot;

    Game game;
    int placement;
    GameMode gameMode;
    CompetitionPlacementPrize prize;
    bool finished;

    public void Initialize (GameMenu gameMenu) {
        game = gameMenu.Game;
    }

    public void Show (int score, int placement, GameMode gameMode, CompetitionPlacementPrize prize) {
        finished = false;
        this.placement = placement;
        this.gameMode = gameMode;
        this.prize = prize;
        placementLabel.text = String.Format("{0}", placement);
        game.Director.Sounds.levelUp.Play();
        tournamentPivot.SetActive(this.gameMode == GameMode.Tournament);
        leaguePivot.SetActive(this.gameMode == GameMode.League);

        // Set particles to be total score particles
        // Restart the effect
        confetti.Stop();
        confetti.time = 0;
        confetti.Simulate(0.001f);
        confetti.Play();

        // Turn on the trophy

        int medalIndex = Mathf.Clamp(placement-1, 0, medals.Length-1);
        for (int i = 0; i < medals.Length; i++){
            medals[i].SetActive(medalIndex == i);
        }
 
        if (gameMode == GameMode.Tournament) {
            if (placement == 1) {
                game.Director.GameEventManager.FireEvent(GameEventType.WinTournament);
            }
        }

        ControllerInputManager.Instance.RefreshGroups();

        // reset after ending the Comp
        if (gameMode == GameMode.League) {
            // Only the rewards of the mode that ended are reset, and the save that follows
            // persists the reset.
            game.Director.UserSettings.LeagueParticipationRewards.Reset();
        } else {
            game.Director.UserSettings.TournamentParticipationRewards.Reset();
        }
        
        // Save
        game.SaveUserSettings();
    }

    public bool Finished {
        get {
            return finished;
        }
    }

    void ClaimClicked (UIEvent e) {
        finished = true;
        confetti.Stop();
        // This view is popped before the gear box is pushed, so the gear box takes its place on
        // the overlay stack.
        game.GameMenu.OverlayViews.PopView();

        GearBoxView gbv = game.GameMenu.OverlayViews.PushView<GearBoxView>();
        GearBoxView.BoxType type;
        // No prize gives the default gear box. Otherwise Bucks win over Coins, so a prize with
        // both grants only Bucks, and a prize with neither also falls back to a gear box.
        if (prize == null) {
            type = GearBoxView.BoxType.GearBox;
        } else if (prize.Bucks > 0) {
            // Bucks
            ShopItem item = new ShopItem();
            // Bucks are granted as a BuyDiamonds shop item in a one-item custom box.
            item.Type = ShopItemType.BuyDiamonds;
            item.Amount = prize.Bucks;

            gbv.CustomBoxList = new List<ShopItem>();
            gbv.CustomBoxList.Add(item);
            type = GearBoxView.BoxType.Custom;
        } else if (prize.Coins > 0) {
            // Coins
            ShopItem item = new ShopItem();
            item.Type = ShopItemType.BuyCoins;
            item.Amount = prize.Coins;

            gbv.CustomBoxList = new List<ShopItem>();
            gbv.CustomBoxList.Add(item);
            type = GearBoxView.BoxType.Custom;
        } else {
            // Gear Box
            type = GearBoxView.BoxType.GearBox;
        }

        gbv.Show(type);
    }
}
