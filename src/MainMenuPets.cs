/*
 * Collects the inspector-set references for a pet menu: a scroll list, name and description
 * labels, an upgrade button, and a transform for the selected pet.
 */
using UnityEngine;

public class MainMenuPets : MonoBehaviour
{
    public MainMenuPetsScrollList scrollList;
    public UILabel nameLabel;
	public UILabel descriptionLabel;
    public MainMenuPetsUpgradeButton upgradeButton;
	public Transform selectedPetTransform;

    private GameDirector director;
    private GameMenu gameMenu;
    private GameObject selectedPet;
    private GameObject selectedPetInWorld;
	
	public void Initialize(GameMenu gameMenu)
    {
    }
}
