/*
 * Editor-assigned icon sprite and title label for one left-side activity button.
 */
using UnityEngine;

//活动页面左侧按钮元素
public class ActivityButton : MonoBehaviour{
    public UISlicedSprite icon;
    public UILabel title;
}
