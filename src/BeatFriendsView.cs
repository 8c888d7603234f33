/*
 * Plays the celebration shown when the player passes a friend on the score board. Initialize
 * creates a fiber that Update steps every frame and fetches the two score board items from their
 * instantiators. Show restarts the confetti and borrows the current character's skin model by
 * reparenting it under characterPivot on this view's layer. It then fills the two rows with the
 * player one rank below the friend and starts FlowLogic, which plays the claim animation, slides
 * the rows past each other and swaps their labels halfway through. CloseClicked stops the fiber,
 * returns the skin to its saved parent, layer and animation, and sets Finished.
 */
using System.Collections;
using UnityEngine;

public class BeatFriendsView : View, IGameView {
    public ParticleSystem confetti;
    public Transform characterPivot;
    public Instantiator2 yourScoreInstantiator;
    public Instantiator2 friendScoreInstantiator;
    public Transform startPivot;
    public Transform endPivot;
    public GameObject cellItem;
    public ParticleSystem puffParticleEffect;

    GamePlayerSkin skin;
    Game game;
    Fibers.Fiber flowFiber;
    AnimationDatabase.AnimationEntry idle;
    AnimationDatabase.AnimationEntry yeah;
    Transform oldTransform;
    int skinLayer;
    MainMenuScoreBoardItem yourScoreItem;
    MainMenuScoreBoardItem friendScoreItem;
    AnimationDatabase.AnimationEntry oldPlayingAnim;
    bool finished;

    public void Initialize (GameMenu gameMenu) {
        game = gameMenu.Game;

        // This fiber only advances when Update calls Step.
        flowFiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
        yourScoreInstantiator.DisableAutomaticInstanceCreation = true;
        yourScoreItem = yourScoreInstantiator.GetInstanceAs<MainMenuScoreBoardItem>();

        friendScoreInstantiator.DisableAutomaticInstanceCreation = true;
        friendScoreItem = friendScoreInstantiator.GetInstanceAs<MainMenuScoreBoardItem>();
        cellItem.SetActive(false);
    }

    void Update () {
        if (flowFiber != null) {
            flowFiber.Step();
        }
    }

    public void Show (CloudScore yourScore, CloudScore friendScore, int friendRank, int newScore) {
        finished = false;

        Character character = game.Director.UserSettings.Characters.Current;

        game.Director.Sounds.levelUp.Play();
 
        // Set particles to be total score particles
        // Restart the effect
        confetti.Stop();
        confetti.time = 0;
        confetti.Simulate(0.001f);
        confetti.Play();
 
        skin = character.Definition.SkinModel;
        // Layer, parent and current animation are saved before moving the skin, so CloseClicked
        // can put it back as it was found.
        skinLayer = skin.gameObject.layer;
        oldTransform = skin.transform.parent;
        skin = character.Definition.SkinModel;
        oldPlayingAnim = skin.animationPlayer.CurrentAnimation;
 
        skin.transform.parent = characterPivot;
        skin.transform.localScale = Vector3.one;
        skin.transform.localPosition = Vector3.zero;
        skin.transform.localRotation = Quaternion.identity;
        // The skin and its children take this view's layer, so they are drawn with the rest of
        // this view.
        NGUITools.SetLayer(skin.gameObject, gameObject.layer);
        skin.gameObject.SetActive(true);
       
        idle = skin.animationPlayer.GetAnimation("LevelUpIdle");
        yeah = skin.animationPlayer.GetAnimation("LevelUpClaim");
        // Idle plays during FlowLogic's first 0.3 second wait.
        skin.animationPlayer.Play(idle);

        TactileCloudUser yourCloudUser = game.Director.CloudClient.GetUserForCloudId(yourScore.UserId);
        TactileCloudUser friendCloudUser = game.Director.CloudClient.GetUserForCloudId(friendScore.UserId);
        yourScoreItem.Initialize (game, yourCloudUser, yourScore, game.Director.FacebookClient, false);
        // The player starts one place below the friend. With friendRank 3 the friend shows 4 and
        // the player 5, and FlowLogic later swaps these labels.
        yourScoreItem.SetRank(friendRank + 2, true);
        friendScoreItem.Initialize (game, friendCloudUser, friendScore, game.Director.FacebookClient, false);
        friendScoreItem.SetRank(friendRank + 1, false);
        // FlowLogic uses skin, so it is started only after skin has been set above.
        flowFiber.Start(FlowLogic(yourScore, friendScore, friendRank, newScore));
        ControllerInputManager.Instance.RefreshGroups();
    }

    public bool Finished {
        get {
            return finished;
        }
    }
    /// <summary>
    /// The finished flag limits the restore below to once per Show, since skin is null after it.
    /// </summary>
    void CloseClicked (UIEvent e) {
        if (finished) {
            return;
        }
        finished = true;
        confetti.Stop();
        // Stops FlowLogic if it is still running before the skin is handed back.
        flowFiber.Terminate();

        skin.transform.parent = oldTransform;
        skin.transform.localScale = Vector3.one;
        skin.transform.localRotation = Quaternion.identity;
        skin.transform.localPosition = Vector3.zero;
        NGUITools.SetLayer(skin.gameObject, skinLayer);
        skin.animationPlayer.Play(oldPlayingAnim);
        skin = null;
    }

    /// <summary>
    /// Timeline: wait 0.3 s, play the claim animation and then idle, wait 0.5 s, then run a 1 s
    /// eased move in which the two rows trade places.
    /// </summary>
    IEnumerator FlowLogic (CloudScore yourScore, CloudScore friendScore, int friendRank, int newScore) {
        // Wait a bit
        yield return FiberHelper.Wait(0.3f);
       
        // Play Level up
        skin.animationPlayer.Play(yeah);
        skin.animationPlayer.Play(idle, true);

        yield return FiberHelper.Wait(0.5f);

        // Switch the users
        float timer = 1f;
        // The player's row moves along a path shifted by -2 in z, keeping it apart in depth from
        // the friend's row it crosses.
        Vector3 offset = new Vector3(0, 0, -2f);
        AnimationCurve ease = AnimationCurve.EaseInOut(0, 0, 1, 1);

        yield return FiberHelper.Compound(
            FiberAnimations.MoveTransform(yourScoreInstantiator.transform, startPivot.position + offset, endPivot.position + offset, ease, timer),
            FiberAnimations.MoveTransform(friendScoreInstantiator.transform, endPivot.position, startPivot.position, ease, timer),
            FiberAnimations.TimedEvent(timer*0.5f, ()=>{
                yourScoreItem.rankLabel.text = (friendRank+1).ToString();
                friendScoreItem.rankLabel.text = (friendRank+2).ToString();
                yourScoreItem.scoreLabel.text = Language.FormatNumber(newScore);
            })
        );

        puffParticleEffect.Play();
    }
}
