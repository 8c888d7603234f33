using UnityEngine;

/// <summary>
/// A named look for a label, assigned to UILabel.fontStyle.
/// </summary>
[System.Serializable]
public class UIFontStyle
{
}
