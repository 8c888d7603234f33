/*
 * Shows the new high score celebration. Show restarts the confetti, writes newScore into the label
 * and borrows the current character's skin by reparenting it under characterPivot on this view's
 * layer. It then plays the claim animation followed by idle. CloseClicked puts the skin back under
 * its saved parent with its saved layer and animation and sets Finished, which ViewDirector polls
 * to pop the active view.
 */
using UnityEngine;

public class NewHighScoreView : View, IGameView {
    public ParticleSystem confetti;
    public Transform characterPivot;
    public UILabel scoreLabel;

    GamePlayerSkin skin;
    Game game;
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
    }

    public void Show (int newScore, int skateDistance) {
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
        // These saved values let CloseClicked restore the skin as it was before Show.
        skinLayer = skin.gameObject.layer;
        oldTransform = skin.transform.parent;
        skin = character.Definition.SkinModel;
        oldPlayingAnim = skin.animationPlayer.CurrentAnimation;
 
        skin.transform.parent = characterPivot;
        skin.transform.localScale = Vector3.one;
        skin.transform.localPosition = Vector3.zero;
        skin.transform.localRotation = Quaternion.identity;
        // The skin and its children take this view's layer, so they render with this view.
        NGUITools.SetLayer(skin.gameObject, gameObject.layer);
        skin.gameObject.SetActive(true);
       
        idle = skin.animationPlayer.GetAnimation("LevelUpIdle");
        yeah = skin.animationPlayer.GetAnimation("LevelUpClaim");

        skin.animationPlayer.Play(yeah);
        skin.animationPlayer.Play(idle, true);

        scoreLabel.text = Language.FormatNumber(newScore);

        ControllerInputManager.Instance.RefreshGroups();
    }

    public bool Finished {
        get {
            return finished;
        }
    }
    /// <summary>
    /// The finished flag makes later clicks do nothing, since skin is set to null below.
    /// </summary>
    void CloseClicked (UIEvent e) {
        if (finished) {
            return;
        }
        finished = true;

        confetti.Stop();
        skin.transform.parent = oldTransform;
        skin.transform.localScale = Vector3.one;
        skin.transform.localRotation = Quaternion.identity;
        skin.transform.localPosition = Vector3.zero;
        NGUITools.SetLayer(skin.gameObject, skinLayer);
        skin.animationPlayer.Play(oldPlayingAnim);
        skin = null;
    }
}
