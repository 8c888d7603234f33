using UnityEngine;

/// <summary>
/// One slot of a SlotProgressBar: On is shown when the slot is reached, Off otherwise.
/// </summary>
public class SlotProgressBarSlot : MonoBehaviour
{
	public GameObject On;
	public GameObject Off;
}
