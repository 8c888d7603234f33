/*
 * Keeps a mission panel hosted by an Instantiator2 and reinitializes it with the game whenever a
 * TabShown message arrives.
 */
using UnityEngine;

public class MainMenuMissionsTab : MonoBehaviour
{

    public Instantiator2 missionPanel;
    private Game game;

    public void Initialize(Game game)
    {


        this.game = game;

        this.missionPanel.DisableAutomaticInstanceCreation = true;
        this.missionPanel.GetInstanceAs<MissionPanel>();


    }


    private void TabShown()
    {
        this.missionPanel.GetInstanceAs<MissionPanel>().Initialize(game, true, false);
    }

}
