/*
 * Shows one letter tile that switches between an active and an inactive child object. SetLetter
 * sets the text and resets the tile to inactive. The IsActive setter ignores unchanged values,
 * refreshes the visuals, and plays the particle effect on an off-to-on change when ParticleEnabled
 * is set.
 */
using UnityEngine;

public class InGameSuperSkateLetter : MonoBehaviour
{	
	public GameObject active;	
	public GameObject inactive;

	public UILabel letterLabel;
	public UIContainer container;
  
	public ParticleSystem particleEffect;
	public bool ParticleEnabled;

	public void SetLetter(string letter)
	{		
		this.letterLabel.text = letter;
		this.letterLabel.ForceUpdate();

		// Assigns the field directly instead of going through IsActive, so resetting a letter
		// never plays the particle effect.
		this.isActive = false;		
		this.Refresh();
	}

	private bool isActive;

	public bool IsActive
	{
		set
		{
			// This early return means the particle effect plays only on an actual off-to-on
			// change.
			if(this.isActive == value)
			{
				return;
			}

			this.isActive = value;		
			this.Refresh();		

			if (this.isActive && this.ParticleEnabled)
            {
                this.particleEffect.Play();
            }
		}
		get
		{
			return this.isActive;
		}
	}
	
	private void Refresh()
	{		
		this.active.SetActive(this.isActive);
		this.inactive.SetActive(!this.isActive);		
	}	
}
