/*
 * Editor-assigned references for one award entry: its button, title label and award object.
 */
using UnityEngine;

//奖励子元素
public class ActivityAwardItem : MonoBehaviour{
    public GameObject awardButton;
    public UILabel awardTitle;
    public GameObject award;
}
