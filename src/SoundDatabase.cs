/*
 * Inspector-assigned sound definitions, grouped under GUIHeader titles, plus static bookkeeping
 * for looping audio sources. Initialize stores the game in a static field, creates the looping
 * list and subscribes to PausedChanged. It must run before AddLoopingSound or RemoveLoopingSound
 * touch the list. On each pause change every registered source is paused or played again, and
 * sources already destroyed are dropped. Because the list and the game are static, the last
 * Initialize call on any instance wins.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundDatabase : MonoBehaviour
{
	/// <summary>
	/// A GUIHeader tags only the field just after it; the fields that follow belong to that group
	/// only by their position, up to the next header.
	/// </summary>
	[GUIHeader("Helicopter")]
	public SoundDefinition heliEscape;
	public SoundDefinition heliEnter;
	public SoundDefinition heliExit;
	public SoundDefinition heliCatch;
	public SoundDefinition heliShout;
	public SoundDefinition heliRotor;
	public SoundDefinition heliStart;

	[GUIHeader("Collectables")]
	public SoundDefinition coin;
	public SoundDefinition coinStreak;
	public SoundDefinition superSkateLetterPickup;

	[GUIHeader("Powerups")]
	public SoundDefinition powerupRocketCollect;
	public SoundDefinition powerupRocketLoop;
	public SoundDefinition powerupShieldCollect;
	public SoundDefinition powerupScoredoublerCollect;
	public SoundDefinition powerupMagnetCollect;
	public SoundDefinition powerupRainbowCollect;
	public SoundDefinition powerupFinished;
	public SoundDefinition boostFinalBlast;
	public SoundDefinition boostShield;
	public SoundDefinition boostHeadstart;

	[GUIHeader("Environment")]
	public SoundDefinition airplane;
	public SoundDefinition birds;
	public SoundDefinition glassBreak;

	[GUIHeader("Enemies")]
	public SoundDefinition missileWarning;
	public SoundDefinition missileEnter;
	public SoundDefinition missileExplode;
	public SoundDefinition cameraActivate;
	public SoundDefinition cameraDestroyed;
	public SoundDefinition collideWithHuman;
	public SoundDefinition swatDown;
	public SoundDefinition poolSplash;
	public SoundDefinition collideCardBoard;
	public SoundDefinition wallHit;
	public SoundDefinition enemyPuff;
	public SoundDefinition hitCone;

	[GUIHeader("Character")]
	public SoundDefinition boyYell;
	public SoundDefinition boyUgh;
	public SoundDefinition boyTrick;
	public SoundDefinition girlYell;
	public SoundDefinition girlUgh;
	public SoundDefinition girlTrick;
    public SoundDefinition barryYell;
    public SoundDefinition barryUgh;
    public SoundDefinition barryTrick;
	public SoundDefinition christyYell;
	public SoundDefinition christyUgh;
	public SoundDefinition christyTrick;
	public SoundDefinition pepeYell;
	public SoundDefinition pepeUgh;
	public SoundDefinition pepeTrick;
	public SoundDefinition kuroYell;
	public SoundDefinition kuroUgh;
	public SoundDefinition kuroTrick;
	public SoundDefinition laraYell;
	public SoundDefinition laraUgh;
	public SoundDefinition laraTrick;
	public SoundDefinition characterJump;
	public SoundDefinition characterJumpLand;
	public SoundDefinition characterDoubleJump;
	public SoundDefinition characterGrind;
	public SoundDefinition characterHighFive;
	public SoundDefinition characterSuperSkateActivated;
	public SoundDefinition characterAlleyLand;
    public SoundDefinition characterMenuRun;

	[GUIHeader("Pets")]
	public SoundDefinition petDogMenu;
	public SoundDefinition petDogBark;
	public SoundDefinition petRacoonMenu;
	public SoundDefinition petParrotMenu;
	public SoundDefinition petParrotSwoop;

	[GUIHeader("UI")]
	public SoundDefinition buttonClick;
	public SoundDefinition selectionArrowButtonClick;
	public SoundDefinition freeButtonClick;
	public SoundDefinition purchaseButtonClick;
	public SoundDefinition tabButtonClick;
	public SoundDefinition playButtonClick;
	public SoundDefinition openGearLoop;
	public SoundDefinition openGearBox;
	public SoundDefinition levelUp;
	public SoundDefinition notification;
    public SoundDefinition menuCharacterRun;
	public SoundDefinition receiveLives;
	public SoundDefinition uiTransition;
	public SoundDefinition continueClicked;
	public SoundDefinition claimClicked;
	public SoundDefinition medalHit;
    public SoundDefinition openShopItem;
	public SoundDefinition bonusScoreAppear;
	public SoundDefinition bonusScoreImpact;

	[GUIHeader("Tutorial")]
	public SoundDefinition tutorialStepTick;
    public SoundDefinition tutorialStepComplete;
    public SoundDefinition tutorialStepFail;

    /// <summary>
    /// Sources that keep playing across frames, shared by all instances.
    /// </summary>
    private static List<AudioSource> loopingSounds;

    private static Game game;

    /// <summary>
    /// The player's sound setting, read at each play; on until a game is initialized.
    /// </summary>
    public static bool SoundsEnabled
    {
        get { return game == null || game.Director.UserSettings.Settings.SoundsEnabled; }
    }

    public void Initialize(Game game)
    {
        // This is a new list, so sources added before a later Initialize call are no longer paused
        // or resumed.
        loopingSounds = new List<AudioSource>();
        SoundDatabase.game = game;
        game.PausedChanged += HandlePausedChanged;
    }

	void HandlePausedChanged (Game obj)
	{
		for (int i = 0; i < loopingSounds.Count; ++i)
		{
			// A destroyed Unity object compares equal to null. After a removal the index steps
			// back, so the next entry, now shifted into this slot, is not skipped; e.g. with [A,
			// null, B] the null at 1 is removed and i returns to 1 for B.
			if (loopingSounds [i] == null)
			{
				loopingSounds.RemoveAt (i--);
			}
			else if (obj.Paused)
			{
				loopingSounds [i].Pause ();
			}
			else
			{
				loopingSounds [i].Play ();
			}
		}
    }

    public static void AddLoopingSound(AudioSource audioSource)
    {
        // Only sources added here are paused and resumed with the game.
        loopingSounds.Add(audioSource);
    }

    public static void RemoveLoopingSound(ref AudioSource audioSource)
    {
        // The whole GameObject holding the source is destroyed, and the caller's variable is set
        // to null through the ref parameter.
        loopingSounds.Remove(audioSource);
        Destroy(audioSource.gameObject);
        audioSource = null;
    }
}
