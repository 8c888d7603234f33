/*
 * Plays interface sounds for global click events and shop purchases. Initialize stores game and
 * subscribes both handlers, which read game and so need Initialize to have run. Only enabled
 * GenericButtons react to clicks: the button type picks the sound, and a button with a scale
 * transform also gets a bounce.
 */
using System.Collections;
using Fibers;
using UnityEngine;

public class UISounds {
    private Game game;

    public void Initialize(Game game) {
        this.game = game;

        UIGlobalEvents.OnClick += HandleUIGlobalEventsOnClick;
        ShopItem.ShopItemTypePurchased += HandleShopItemShopItemTypePurchased;
    }

    private void HandleShopItemShopItemTypePurchased(ShopItemType obj) {
        game.Director.Sounds.purchaseButtonClick.Play();
    }
    void HandleUIGlobalEventsOnClick (GameObject gameObject, object value) {
        GenericButton button = gameObject.GetComponent<GenericButton>();

        if (button == null) {
            return;
        }
        if (!button.enabled) {
            return;
        }

        // Handle sounds
        switch (button.buttonType) {
            case GenericButton.ButtonType.Free:
                game.Director.Sounds.freeButtonClick.Play();
                break;
            case GenericButton.ButtonType.Tab:
                game.Director.Sounds.tabButtonClick.Play();
                break;
            case GenericButton.ButtonType.SelectionArrow:
                game.Director.Sounds.selectionArrowButtonClick.Play();
                break;
            case GenericButton.ButtonType.Play:
                game.Director.Sounds.playButtonClick.Play();
                break;
            default:
                game.Director.Sounds.buttonClick.Play();
                break;
        }

        // Do button bounce
        if (button.scaleTransform != null) {
            // The bounce runs on the shared fiber pool, since this plain class has no Update of
            // its own to step a fiber.
            FiberCtrl.Pool.Run(Animate(button), false);
        }
    }
    /// <summary>
    /// Scales from zero back to the button's original size, using the configured curve and
    /// duration.
    /// </summary>
    IEnumerator Animate(GenericButton button) {
        // Animate the button click animation
        yield return FiberAnimations.ScaleTransform(button.scaleTransform, Vector3.zero, button.originalTransformSize, game.Director.interfaceSettings.ButtonClickCurve, game.Director.interfaceSettings.ButtonClickDuration);
    }
}
