/*
 * Holds the icon sprite and count label that the activity tab fills in for each award.
 */
using UnityEngine;

public class ActivityItem : MonoBehaviour
{
	public UISprite icon;
	public UILabel text;
	
}
