/*
 * Editor-assigned title label and icon sprite for a claim button.
 */
using UnityEngine;

//领取按钮元素
public class ActivityGetButtons : MonoBehaviour{
    public UILabel getButtonTitle;
    public UISlicedSprite getButtonIcon;
}
