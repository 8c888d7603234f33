/*
 * Drives a pet's action button, which has three pivots: buy with a coin price, select, or
 * deselect. Initialize hides all three and caches the user's pet manager. UpdatePet then shows one
 * of them, chosen by whether the pet is owned and whether it is the current pet. The UI handlers
 * Select, Deselect and Buy each raise the matching event with this button as the sender.
 */
using UnityEngine;

public class MainMenuPetsUpgradeButton : MonoBehaviour
{
    public GameObject BuyPivot;
    public GameObject SelectPivot;
    public GameObject DeselectPivot;
    public UILabel buyPriceLabel;
    
    PetManager petManager;
    
	public void Initialize(GameMenu gameMenu)
    {
		BuyPivot.SetActive(false);
        SelectPivot.SetActive(false);
        DeselectPivot.SetActive(false);
        petManager = gameMenu.Game.Director.UserSettings.Pets;
    }
    
    public void UpdatePet(Pet pet, PetDefinition petDefinition)
    {
        if (pet != null)
        {
            // Example: an owned pet that is not current shows Select, and the current pet shows
            // Deselect.
            bool notCurrentPet = pet != petManager.Current;
            SelectPivot.SetActive(notCurrentPet);
            DeselectPivot.SetActive(!notCurrentPet);
            BuyPivot.SetActive(false);
        }
        else
        {
            SelectPivot.SetActive(false);
            DeselectPivot.SetActive(false);
            BuyPivot.SetActive(pet == null);
            
            // Only unowned pets reach this line, so petDefinition must be non-null here.
            buyPriceLabel.text = petDefinition.CoinPrice.ToString();
        }
    }
	
	/// <summary>
	/// Each event starts with an empty delegate, so it can be raised without a null check.
	/// </summary>
	public event System.Action<MainMenuPetsUpgradeButton> SelectClicked = delegate {};
	public event System.Action<MainMenuPetsUpgradeButton> DeselectClicked = delegate {};
	public event System.Action<MainMenuPetsUpgradeButton> BuyClicked = delegate {};


	void Select(UIEvent e)
	{
		SelectClicked(this);
	}
	
	void Deselect(UIEvent e)
	{
		DeselectClicked(this);
	}
	
	void Buy(UIEvent e)
	{
		BuyClicked(this);
	}
}
