/*
 * Asks the player to rate the game while showing the current character's skin. Show saves the skin
 * model's layer and parent, builds the skin through the skinner and moves the skinner's whole tree
 * onto the skinner's layer. The first of the three return clicks sets the exit code and a
 * RatingViewResult, then restores the model's parent, local transform and layer. The don't-ask
 * toggle only changes the result of the second button.
 */
using Fibers;
using UnityEngine;

public class RatingView : View, IGameView
{
    public GamePlayerSkinner skinner;
    public GameObject checkButtonSelected, checkButtonDeselected;

    private Transform oldTransform;
    private GamePlayerSkin skinModel;
    private int skinLayer;
    private RatingViewResult rvResult;
    private bool isChecked;

    private int exit = -1;

    public void Initialize(GameMenu gameMenu)
    {
    }

    public void Show(UserSettingsManager UserSettings)
    {
        exit = -1;
        rvResult = RatingViewResult.EXIT;
        skinModel = UserSettings.Characters.Current.Definition.SkinModel;
        // The layer and parent are saved before CreateSkin so that Exit can restore them.
        skinLayer = skinModel.gameObject.layer;
        oldTransform = skinModel.transform.parent;
        skinner.CreateSkin(UserSettings.Characters.Current.Definition);
        // Gives every descendant the skinner's own layer, so the created skin shares it.
        SetLayerRecursively(skinner.transform, skinner.gameObject.layer);
        checkButtonDeselected.SetActive(true);
        checkButtonSelected.SetActive(false);
        ControllerInputManager.Instance.RefreshGroups();
    }

    /// <summary>
    /// Recurses depth-first; enumerating a Transform yields its direct children.
    /// </summary>
    private void SetLayerRecursively(Transform trans, int layer)
    {
        trans.gameObject.layer = layer;
        foreach (Transform child in trans)
        {
            SetLayerRecursively(child, layer);
        }
    }

    private void Return0Click(UIEvent e)
    {
        // Button 0 maps to FIVE_STARS with exit code 0.
        rvResult = RatingViewResult.FIVE_STARS;
        Exit(0);
    }

    private void Return1Click(UIEvent e)
    {
        // With the box ticked the result is FOUR_OR_LESS_DONT_ASK, otherwise FOUR_OR_LESS; the
        // exit code is 1 either way.
        if (isChecked)
            rvResult = RatingViewResult.FOUR_OR_LESS_DONT_ASK;
        else
            rvResult = RatingViewResult.FOUR_OR_LESS;
        Exit(1);
    }

    private void Return2Click(UIEvent e)
    {
        // Button 2 maps to EXIT, the same default Show sets.
        rvResult = RatingViewResult.EXIT;
        Exit(2);
    }

    private void DontAskMeAgainClicked(UIEvent e)
    {
        isChecked = !isChecked;
        checkButtonDeselected.SetActive(!isChecked);
        checkButtonSelected.SetActive(isChecked);
    }

    private void Exit(int exitCode)
    {
        // Only the first exit restores the model; later calls leave the exit code unchanged.
        if (exit != -1)
        {
            return;
        }
        exit = exitCode;
        skinModel.transform.parent = oldTransform;
        // Scale, rotation and position are reset to identity under the restored parent.
        skinModel.transform.localScale = Vector3.one;
        skinModel.transform.localRotation = Quaternion.identity;
        skinModel.transform.localPosition = Vector3.zero;
        SetLayerRecursively(skinModel.transform, this.skinLayer);
    }

    public bool Finished
    {
        get
        {
            return exit != -1;
        }
    }

    public int ExitCode
    {
        get
        {
            return exit;
        }
    }

    public RatingViewResult RatingViewResult
    {
        get
        {
            return rvResult;
        }
    }
}
