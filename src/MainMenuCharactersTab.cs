/*
 * Shows the detail panel for the character picked in MainMenuCharacters and redraws it each time
 * that component raises CharacterUpdated. Owned characters get the mission panel with its
 * colliders enabled. Unowned characters get their name and ability text, plus a countdown fiber
 * held in timerFiber when they can expire. The cached definition and owned entity let
 * UpdateOutfitsButton and updateCurrentSelectCharInfo redraw later without a new event.
 */
using System.Collections;
using Fibers;
using UnityEngine;

public class MainMenuCharactersTab : MonoBehaviour
{
	public MainMenuCharacters characters = null;

	public UILabel specialAbilityLabel = null;
    public Instantiator2 missionPanel = null;

    public GameObject purchasedPivot = null;
    public GameObject notPurchasedPivot = null;

    public UILabel abilityDescription = null;
    public UILabel nameLabel = null;

    public GameObject genericCharacterPivot = null;
    public GameObject miaCharacterPivot = null;

    public GameObject expirationPivot = null;
    public UILabel expirationDaysLabel = null;
    public UILabel expirationTimerLabel = null;

    public UILabel characterName;

    public GameObject cheatUnlockButton = null;
    public GameObject cheatRankButton = null;
    
    public GameObject outfitsButtonPivot = null;
    public MainMenuOutfitsButton outfitsButton = null;

    /// <summary>
    /// At most one countdown fiber is kept here; it is terminated when a new one starts or when the
    /// tab is hidden.
    /// </summary>
    private Fiber timerFiber = null;
	private Game game = null;
	/// <summary>
	/// Null when the user does not own currentCharacter.
	/// </summary>
	private Character selectedCharacter;
	private CharacterDefinition currentCharacter;
	
    /// <summary>
    /// Subscribes to the characters component and to the mission panel's RankedUp event, so a
    /// rank-up refreshes the outfits button. It also turns off the panel's automatic instance
    /// creation and hides the cheat buttons.
    /// </summary>
    public void Initialize(Game game)
    {
        this.game = game;

        this.characters.CharacterUpdated += this.CharacterUpdated;
        this.missionPanel.DisableAutomaticInstanceCreation = true;
        this.missionPanel.GetInstanceAs<MissionPanel>().RankedUp += this.UpdateOutfitsButton;

        this.timerFiber = null;
        this.cheatUnlockButton.SetActive(false);
        this.cheatRankButton.SetActive(false);
    }
    
    private void UpdateOutfitsButton()
    {
        outfitsButton.UpdateUI(game, selectedCharacter, currentCharacter);
    }

    /// <summary>
    /// Stores the definition and owned entity first, because UpdateOutfitsButton at the end reads
    /// both. The purchased and not-purchased pivots are always set as opposites.
    /// </summary>
    private void CharacterUpdated(CharacterDefinition characterDefinition)
    {
        this.currentCharacter = characterDefinition;
        this.selectedCharacter = game.Director.UserSettings.Characters.GetEntityFromDefinition(characterDefinition);
		this.purchasedPivot.SetActive(this.selectedCharacter != null);
        this.notPurchasedPivot.SetActive(this.selectedCharacter == null);

        if (this.selectedCharacter == null)
        {
        	this.specialAbilityLabel.text = Language.Get(characterDefinition.Ability.ToString().ToUpper()); 

        	this.nameLabel.text = characterDefinition.Name;
            this.abilityDescription.text = Language.Get(characterDefinition.Ability.ToString() + "_description");

            // On this path the generic pivot is always shown and the other pivot hidden.
            bool miaCharacter = false;
            this.genericCharacterPivot.SetActive(!miaCharacter);
            this.miaCharacterPivot.SetActive(miaCharacter);

            this.UpdateExpiration(characterDefinition);
		}
        else
        {
            this.missionPanel.GetInstanceAs<MissionPanel>().Initialize(game, true, false);
            this.missionPanel.GetInstanceAs<MissionPanel>().SetOutfitsButtonAvailable( true );

            // The true argument includes inactive children, so colliders under hidden objects are
            // enabled too.
            Collider[] colliders = this.missionPanel.GetInstanceAs<MissionPanel>().gameObject.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; ++i)
            {
                colliders[i].enabled = true;
            }
        }
        
        this.characterName.text = characterDefinition.NameCN.ToUpperInvariant();

        // The outfits button is shown only when the definition has at least one outfit.
        this.outfitsButtonPivot.SetActive(characterDefinition.Outfits != null && characterDefinition.Outfits.Count > 0);
        this.UpdateOutfitsButton();
    }
	
	/// <summary>
	/// Redraws through the characters component, which raises CharacterUpdated and so redraws this
	/// tab as well.
	/// </summary>
	private void TabShown()
	{
        this.characters.UpdateCharacter();

	}
	
	private void TabHidden()
	{
        this.missionPanel.GetInstanceAs<MissionPanel>().StopHand();

        if (this.timerFiber != null)
        {
            this.timerFiber.Terminate();
            this.timerFiber = null;
        }
	}
    
    /// <summary>
    /// Terminates any previous countdown before deciding, so switching to a character without
    /// expiry leaves no timer writing to the labels.
    /// </summary>
    private void UpdateExpiration(CharacterDefinition characterDefinition)
    {
        bool hasExpiration = characterDefinition.CanExpire(this.game.Director.ConfigurationManager.Config);
        this.expirationPivot.SetActive(hasExpiration);

        if (this.timerFiber != null)
        {
            this.timerFiber.Terminate();
            this.timerFiber = null;
        }

        if (!hasExpiration)
            return;
            
        this.timerFiber = new Fiber(this.UpdateTimer(characterDefinition), FiberBucket.Update);
    }
    
    /// <summary>
    /// Loops about once a second until the expiry time has passed. Under one day it shows hours,
    /// minutes and seconds; otherwise the days label shows Days plus one, so 2 days 5 hours reads
    /// 3. lastDays starts at 0 and this branch needs Days of at least 1, so the first pass always
    /// writes the days text, and later passes only when Days changes.
    /// </summary>
    private IEnumerator UpdateTimer(CharacterDefinition characterDefinition)
    {
        int lastDays = 0;
        while (true)
        {
            System.TimeSpan timeToExpiration = characterDefinition.GetTimeToExpire(this.game.Director.ConfigurationManager.Config);
            if (timeToExpiration.TotalSeconds < 0)
                yield break;

            int days = timeToExpiration.Days;
            if (days < 1)
            {
                this.expirationDaysLabel.gameObject.SetActive(false);
                this.expirationTimerLabel.gameObject.SetActive(true);
                this.expirationTimerLabel.text = string.Format(Language.Get("END_TIMER"), timeToExpiration.Hours, timeToExpiration.Minutes, timeToExpiration.Seconds);
            }
            else
            {
                this.expirationDaysLabel.gameObject.SetActive(true);
                this.expirationTimerLabel.gameObject.SetActive(false);

                if (days != lastDays)
                {
                    lastDays = days;
                    this.expirationDaysLabel.text = string.Format(Language.Get("END_TIMER_DAYS"), days + 1);
                }
            }

            // Subtracts each frame's delta from one second and yields once per frame until the
            // second is used up.
            float timer = 1.0f;
            while (timer > 0f)
            {
                timer -= Time.deltaTime;
                yield return null;
            }
        }
    }

    private void CheatUnlockClicked(UIEvent e)
    {
    }
    
    private void RankCheatButtonClicked(UIEvent e)
    {
    }


	/// <summary>
	/// Redraws from the cached definition; does nothing before Initialize or before the first
	/// CharacterUpdated.
	/// </summary>
	public void updateCurrentSelectCharInfo()
	{
		if (currentCharacter != null && game != null)
		{
			CharacterUpdated(currentCharacter);
		}
	}
}
