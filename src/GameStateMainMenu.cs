/*
 * Manages the carousel of characters on the main menu, along with entering and leaving the menu.
 * Initialize builds one MainMenuCharacter for each definition to display and subscribes to
 * configuration updates. If an update changes the displayed set, the carousel is rebuilt at once
 * while in the main menu, or flagged for the next OnEnabled otherwise. Only the focused entry and
 * its two ring neighbours are shown, and Move animates a one-step rotation on moveFiber, which
 * Logic steps each frame. OnEnabled resets the camera and modules, subscribes to purchase and
 * board events, and picks the view to show; OnDisabled unsubscribes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fibers;

public class GameStateMainMenu : GameState
{
    /// <summary>
    /// Entries are kept in the order FindCharactersToBeDisplayed returned them, which is database
    /// order; all indexes below refer to this list.
    /// </summary>
    List<MainMenuCharacter> characters;

    /// <summary>
    /// Raised by FocusCharacter, and by a rebuild that could not keep the previous selection.
    /// </summary>
    public event System.Action CharactersUpdated;

    /// <summary>
    /// When set, the next OnEnabled shows no view. Every OnEnabled clears it at the end.
    /// </summary>
    public bool DontShowMenu;

    /// <summary>
    /// True until the first OnEnabled finishes. It skips the cloud sync on the first entry and is
    /// passed to ResetModules, the popup check, and the menu view.
    /// </summary>
    bool isFirstTime;

    /// <summary>
    /// Set when a configuration update changes the displayed set outside the main menu; OnEnabled
    /// consumes it.
    /// </summary>
    bool charactersShouldBeRecreatedOnEnable;

    public GameStateMainMenu()
    {
    }

    protected override void Initialize(Game game)
    {
        using (new BasicProfilerTimer("GameStateMainMenu.Initialize()"))
        {
            isFirstTime = true;

            characters = new List<MainMenuCharacter>();

            // The Manual bucket means this fiber advances only through the Step call in Logic.
            moveFiber = new Fiber(FiberBucket.Manual);

            UpdatePets();

            // On this first build the list is empty, so no previous selection can be remembered.
            // The user's current character decides the focus.
            CreateAllCharacters();

            game.Director.ConfigurationManager.ConfigurationUpdated += HandleConfigurationUpdated;

            charactersShouldBeRecreatedOnEnable = false;
        }
    }

    /// <summary>
    /// Compares the two collections by reference membership. It returns true if the counts differ
    /// or if any wanted definition is missing from the entries. Swapping one definition at the same
    /// count gives true, while the same definitions in another order give false.
    /// </summary>
    bool AnyChangeToCurrentDisplayedCharacters(List<CharacterDefinition> charactersToBeDisplayed)
    {
        if (charactersToBeDisplayed.Count != characters.Count)
        {
            return true;
        }

        for (int iDefinition = 0; iDefinition < charactersToBeDisplayed.Count; iDefinition++)
        {
            bool found = false;
            for (int iMenu = 0; iMenu < characters.Count; iMenu++)
            {
                if (characters[iMenu].Character == charactersToBeDisplayed[iDefinition])
                {
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                return true;
            }
        }

        return false;
    }

    void HandleConfigurationUpdated(Configuration obj)
    {
        List<CharacterDefinition> characterDefinitionsToBeDisplayed = FindCharactersToBeDisplayed();

        if (AnyChangeToCurrentDisplayedCharacters(characterDefinitionsToBeDisplayed))
        {
            // A rebuild destroys and creates GameObjects, so outside the menu it is deferred to
            // OnEnabled.
            if (game.CurrentState != Game.State.MainMenu)
            {
                charactersShouldBeRecreatedOnEnable = true;                
            }
            else
            {
                CreateAllCharacters();
            }            
        }
    }

    /// <summary>
    /// A definition is kept if the user owns a character for it. Otherwise it is kept only if it
    /// has not expired under the current configuration, so owned characters remain even after
    /// expiry.
    /// </summary>
    List<CharacterDefinition> FindCharactersToBeDisplayed()
    {
        List<CharacterDefinition> charactersToBeDisplayed = new List<CharacterDefinition>();
        for (int i = 0; i < game.Director.characterDatabase.entities.Count; i++)
        {
            CharacterDefinition characterDefinition = game.Director.characterDatabase.entities[i];
            Character character = game.Director.UserSettings.Characters.GetEntityFromDefinition(characterDefinition);

            if (character != null)
            {
                charactersToBeDisplayed.Add(characterDefinition);
            }
            else if (!(characterDefinition.HasExpired(game.Director.ConfigurationManager.Config)))
            {
                charactersToBeDisplayed.Add(characterDefinition);
            }
        }

        return charactersToBeDisplayed;
    }

    void DestroyAllCharacters()
    {
        for (int i = 0; i < characters.Count; i++)
        {
            GameObject.Destroy(characters[i].gameObject);
        }

        characters.Clear();
    }

    void CreateAllCharacters()
    {
        // Remembers the focused definition so the rebuild can focus it again.
        CharacterDefinition cachedCurrentCharacter = null;
        if (selectedCharacter >= 0 && selectedCharacter < characters.Count)
        {
            cachedCurrentCharacter = characters[selectedCharacter].Character;
        }

        // Setting -1 before destroying keeps the setter from touching entries that are about to be
        // destroyed. The focus flag reaches new entries through CreateCharacter instead.
        selectedCharacter = -1;

        DestroyAllCharacters();

        bool foundCurrent = false;
        List<CharacterDefinition> charactersToBeDisplayed = FindCharactersToBeDisplayed();
        for (int i = 0; i < charactersToBeDisplayed.Count; i++)
        {
            CharacterDefinition characterDefinition = charactersToBeDisplayed[i];
            // An entry matches the remembered definition, or, when nothing was remembered, the
            // user's current character.
            if ((cachedCurrentCharacter == null && game.Director.UserSettings.Characters.Current != null && game.Director.UserSettings.Characters.Current.Definition == characterDefinition) || cachedCurrentCharacter == characterDefinition)
            {
                selectedCharacter = i;
                foundCurrent = true;
            }

            // selectedCharacter was set just above when this entry matched, so the matching entry
            // is created in focus.
            CreateCharacter(characterDefinition, selectedCharacter == i);

            Character character = game.Director.UserSettings.Characters.GetEntityFromDefinition(characterDefinition);
            if (character != null)
            {
                character.ApplyOutfit();
            }
        }

        // If nothing matched, the first entry the user owns becomes focused and current.
        if (!foundCurrent)
        {
            for (int i = 0; i < characters.Count; i++)
            {
                Character characterEntity = game.Director.UserSettings.Characters.GetEntityFromDefinition(characters[i].Character);

                if (characterEntity != null)
                {
                    game.Director.UserSettings.Characters.Current = characterEntity;
                    selectedCharacter = i;

                    break;
                }
            }
        }

        UpdateCharacterBoards();

        EnsureGameAnimationsLoadedForActiveCharacter();

        PositionCharacters(selectedCharacter);

        // Only the fallback case moves the focus through FocusCharacter and notifies listeners,
        // because in that case the selection changed.
        if (!foundCurrent)
        {
            FocusCharacter(game.Director.UserSettings.Characters.Current);

            if (CharactersUpdated != null)
            {
                CharactersUpdated();
            }
        }
    }

    /// <summary>
    /// Keeps game animations loaded only for the focused character. If they are missing, every
    /// entry's animations are unloaded first and then the focused one's are loaded; if they are
    /// already loaded, nothing changes.
    /// </summary>
    public void EnsureGameAnimationsLoadedForActiveCharacter()
    {
        AnimationPlayer activeAnimPlayer = ActiveCharacter.Character.SkinModel.animationPlayer;
        if (!activeAnimPlayer.AreGameAnimationsLoaded())
        {
            for (int i = 0; i < characters.Count; i++)
            {
                MainMenuCharacter menuCharacter = characters[i];
                AnimationPlayer animPlayer = menuCharacter.Character.SkinModel.animationPlayer;
                animPlayer.UnloadGameAnimations();
            }

            activeAnimPlayer.LoadGameAnimations();
        }
    }

    MainMenuCharacter CreateCharacter(CharacterDefinition character, bool isInFocus)
    {
        var go = GameObject.Instantiate(game.Director.mainMenuCharacterPrefab) as GameObject;
        var mmcharacter = go.GetComponent<MainMenuCharacter>();
        mmcharacter.Initialize(character, isInFocus);
        characters.Add(mmcharacter);
        return mmcharacter;
    }

    protected override void OnEnabled()
    {
        // The cloud sync is skipped on the very first entry.
        if (!isFirstTime)
        {
            game.Director.SyncCloud(false);
        }

        if (charactersShouldBeRecreatedOnEnable)
        {
            charactersShouldBeRecreatedOnEnable = false;
            CreateAllCharacters();
        }

        // The menu music uses the selected character, read after any pending rebuild.
        game.MusicPlayer.StartMenu(game.Music, SelectedCharacter.Name);

        AlignCamera(game.StartEnvironment.camera, game.StartEnvironment.IdleCamera);
        UpdatePets();

        game.StartEnvironment.BackInMainMenu();

        game.gameCamera.transform.position = new Vector3(2, 0, 0);

        game.gameCamera.SetEnabled(false);
        game.LevelSpawner.GameElementSpawner.Clear(game.StartEnvironment.ModuleSpawnLocation.position);
        game.ResetModules(isFirstTime);
        game.UpdateModulesFromCamera(game.gameCamera.camera, 0, false);

        game.StartEnvironment.camera.enabled = true;

        // Every entry gets ReattachSkin before PositionCharacters hides all but three of them.
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].ReattachSkin();
        }
        PositionCharacters(selectedCharacter);

        // These subscriptions are removed in OnDisabled, so the handlers run only while the menu
        // is active.
        ShopItem.ShopItemTypePurchased += HandleShopItemShopItemTypePurchased;
        game.Director.GameEventManager.OnEvent += HandleOnEvent;

        // A level set to play directly turns the tutorial off, so the main menu branch below is
        // taken.
        if (Game.PlayThisLevel != null)
        {
            game.Director.UserSettings.TutorialActive = false;
        }

        if (!DontShowMenu)
        {
            if (!(game.Director.UserSettings.TutorialActive))
            {
                
                var mainMenu = game.GameMenu.GetView<MainMenuView>();
                
                // On the first entry the menu is shown at once whether or not a popup appeared. On
                // later entries, if a popup appeared, the menu is shown through
                // ShowMainMenuViewAfterAd instead.
                bool popupShown = mainMenu.TryShowAnyPopups(isFirstTime);

                //if another popup will show, delay main menu calling.
                if(!popupShown || isFirstTime)
                {
                    game.GameMenu.MainViews.ShowView<MainMenuView>().Show(isFirstTime);
                }
                else
                {
                    FiberCtrl.Pool.Run(ShowMainMenuViewAfterAd(isFirstTime));
                }

                

            }
            else
            {
                game.GameMenu.MainViews.ShowView<StartTutorialView>();
            }

        }
        DontShowMenu = false;
        isFirstTime = false;
        game.Helicopter.gameObject.SetActive(false);
    }

    /// <summary>
    /// Waits five frames, then waits for any interstitial to finish when an ad manager exists, and
    /// then shows the menu.
    /// </summary>
    IEnumerator ShowMainMenuViewAfterAd(bool isFirstTime)
    {
        int i = 0;
        while(i < 5) { yield return null; i++; }

        if(game.Director.AdProviderManager != null)
            yield return game.Director.AdProviderManager.WaitForInterstitialToFinish();
        game.GameMenu.MainViews.ShowView<MainMenuView>().Show(isFirstTime);
    }

    public void HideAllCharacters()
    {
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].gameObject.SetActive(false);
        }
    }

    void HandleOnEvent(GameEventManager manager, GameEventType gameEvent, int amount, bool isAbsolute)
    {
        if (gameEvent == GameEventType.BuyBoard)
        {
            UpdateCharacterBoards();
            game.GameMenu.GetView<MainMenuView>().boards.UpdateSaleSticker();
        }
    }

    /// <summary>
    /// Reverses the subscriptions made in OnEnabled.
    /// </summary>
    protected override void OnDisabled()
    {
        game.StartEnvironment.camera.enabled = false;
        ShopItem.ShopItemTypePurchased -= HandleShopItemShopItemTypePurchased;
        game.Director.GameEventManager.OnEvent -= HandleOnEvent;
    }

    protected override IEnumerator Logic()
    {
        while (true)
        {
            // moveFiber is stepped here every frame, so a rotation started by Move plays out
            // across frames.
            moveFiber.Step();

            for (int i = 0; i < characters.Count; i++)
            {
                characters[i].Step();
            }


            yield return null;
        }
    }

    void AlignCamera(Camera camera, Camera alignToThis)
    {
        camera.transform.position = alignToThis.transform.position;
        camera.transform.rotation = alignToThis.transform.rotation;
        camera.fieldOfView = alignToThis.fieldOfView;
    }

    /// <summary>
    /// A value of -1 means no entry is focused.
    /// </summary>
    int _selectedCharacter;
    int selectedCharacter
    {
        get { return _selectedCharacter; }
        // The setter clears IsInFocus on the old entry and sets it on the new one, each only when
        // its index is in range, so out-of-range values such as -1 are accepted.
        set
        {
            if (_selectedCharacter >= 0 && _selectedCharacter < characters.Count)
            {
                characters[_selectedCharacter].IsInFocus = false;
            }

            _selectedCharacter = value;

            if (_selectedCharacter >= 0 && _selectedCharacter < characters.Count)
            {
                characters[_selectedCharacter].IsInFocus = true;
            }
        }
    }

    Fiber moveFiber;

    /// <summary>
    /// Move is ignored while a rotation is still animating. Indexes wrap around: with 5 entries,
    /// backward from 0 gives -1 + 5 = 4, and forward from 4 gives 5 % 5 = 0.
    /// </summary>
    public void Move(bool forward)
    {
        if (!moveFiber.IsTerminated)
            return;

        int oldIndex = selectedCharacter;
        int direction = forward ? 1 : -1;

        int newIndex = selectedCharacter + direction;
        if (newIndex < 0)
            newIndex += characters.Count;
        newIndex %= characters.Count;
        selectedCharacter = newIndex;
        // The selection changes at once; the animation receives the old index because it moves
        // entries out of their previous slots.
        moveFiber.Start(MoveCharacters(oldIndex, direction));

        // The user's current character changes only if the newly focused definition is owned.
        Character selected = game.Director.UserSettings.Characters.GetEntityFromDefinition(SelectedCharacter);
        if (selected != null)
        {
            game.Director.UserSettings.Characters.Current = selected;
        }
    }

    /// <summary>
    /// Focuses the entry whose definition matches the given character. If none matches, the
    /// selection is unchanged, but CharactersUpdated is still raised.
    /// </summary>
    public void FocusCharacter(Character character)
    {
        for (int i = 0; i < characters.Count; i++)
        {
            if (characters[i].Character == character.Definition)
            {
                selectedCharacter = i;
                PositionCharacters(i);
                break;
            }
        }

        if (CharactersUpdated != null)
        {
            CharactersUpdated();
        }
    }

    /// <summary>
    /// Only the focused entry and its neighbours stay active. With two entries, left and right are
    /// the same object and end up at locationNext. With one entry, all three slots are the same
    /// object, which also ends at locationNext.
    /// </summary>
    void PositionCharacters(int index)
    {
        int left = GetCharacterIndex(index - 1);
        int right = GetCharacterIndex(index + 1);

        for (int i = 0; i < characters.Count; i++)
        {
            bool active = (i == left || i == index || i == right);

            characters[i].gameObject.SetActive(active);
        }

        characters[index].transform.position = game.StartEnvironment.locationFocus.transform.position;
        characters[left].transform.position = game.StartEnvironment.locationPrev.transform.position;
        characters[right].transform.position = game.StartEnvironment.locationNext.transform.position;

        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].Repositioned();
        }
    }

    /// <summary>
    /// Adds Count until the index is not negative, then takes the modulo. For example, -4 with 3
    /// entries gives -1, then 2.
    /// </summary>
    int GetCharacterIndex(int index)
    {
        while (index < 0)
            index += characters.Count;

        return index % characters.Count;
    }

    /// <summary>
    /// index is the old focused entry. Going backward, it moves to the next slot, the left
    /// neighbour slides into focus, the right neighbour moves from the next slot to
    /// locationNext.GetPosition(false), and the entry two to the left comes in from
    /// locationPrev.GetPosition(false). Going forward mirrors this.
    /// </summary>
    IEnumerator MoveCharacters(int index, int direction)
    {
        // All four moves run together through Compound and share this 0.75 s duration.
        float duration = 0.75f;
        int left = GetCharacterIndex(index - 1);
        int right = GetCharacterIndex(index + 1);
        bool rotate90Deg = false; 

        if (direction < 0)
        {
            int moveInIndex = GetCharacterIndex(index - 2);

            yield return FiberHelper.Compound(
                characters[index].Move(game.StartEnvironment.locationFocus.transform.position, game.StartEnvironment.locationNext.transform.position, duration, false, false, rotate90Deg),
                characters[left].Move(game.StartEnvironment.locationPrev.transform.position, game.StartEnvironment.locationFocus.transform.position, duration, true, false, rotate90Deg), 
                characters[right].Move(game.StartEnvironment.locationNext.transform.position, game.StartEnvironment.locationNext.GetPosition(false), duration, false, true, rotate90Deg), 
                characters[moveInIndex].Move(game.StartEnvironment.locationPrev.GetPosition(false), game.StartEnvironment.locationPrev.transform.position, duration, false, false, rotate90Deg)
                    );
        }
        else
        {
            int moveInIndex = GetCharacterIndex(index + 2);

            yield return FiberHelper.Compound(
                characters[index].Move(game.StartEnvironment.locationFocus.transform.position, game.StartEnvironment.locationPrev.transform.position, duration, false, false, rotate90Deg), 
                characters[left].Move(game.StartEnvironment.locationPrev.transform.position, game.StartEnvironment.locationPrev.GetPosition(false), duration, false, true, rotate90Deg), 
                characters[right].Move(game.StartEnvironment.locationNext.transform.position, game.StartEnvironment.locationFocus.transform.position, duration, true, false, rotate90Deg), 
                characters[moveInIndex].Move(game.StartEnvironment.locationNext.GetPosition(false), game.StartEnvironment.locationNext.transform.position, duration, false, false, rotate90Deg)
                    );
        }
    }

    /// <summary>
    /// The modulo brings an index at or above Count back into range; for example, 5 with 4 entries
    /// gives 1.
    /// </summary>
    public CharacterDefinition SelectedCharacter
    {
        get { return characters[selectedCharacter % characters.Count].Character; }
    }

    /// <summary>
    /// Every entry shows the board that the user currently has selected.
    /// </summary>
    public void UpdateCharacterBoards()
    {
        for (int i = 0; i < characters.Count; i++)
        {
            characters[i].UpdateBoard(game.Director.UserSettings.Boards.Current.Definition);
        }
    }

    public MainMenuCharacter ActiveCharacter
    {
        get { return characters[selectedCharacter % characters.Count]; }
    }

    /// <summary>
    /// Places the current pet on the environment's pet marker; with no pet, nothing happens.
    /// </summary>
    public void UpdatePets()
    {
        if (game.Director.UserSettings.Pets.CurrentPet != null)
        {
            game.Director.UserSettings.Pets.CurrentPet.transform.position = this.game.StartEnvironment.petLocation.position;
            game.Director.UserSettings.Pets.CurrentPet.transform.rotation = this.game.StartEnvironment.petLocation.rotation;
        }
    }

    /// <summary>
    /// Only skateboard purchases refresh the boards and the sale sticker, the same refresh a
    /// BuyBoard event triggers.
    /// </summary>
    void HandleShopItemShopItemTypePurchased(ShopItemType obj)
    {
        if (obj != ShopItemType.Skateboard)
        {
            return;
        }

        UpdateCharacterBoards();
        game.GameMenu.GetView<MainMenuView>().boards.UpdateSaleSticker();
    }
}
