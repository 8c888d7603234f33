/*
 * Holds the scroll panel, item prefab and camera for a horizontal pet list, along with private
 * item lists, the pet database and the item size.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenuPetsScrollList : MonoBehaviour
{
    public UIScrollableHorizontalPanelBase scrollPanel;
    public GameObject itemPrefab;
    public Camera listCamera;

    private PetDatabase database;
    private List<MainMenuPetsScrollItem> availablePets;
    private List<MainMenuPetsScrollItem> items;
    private Vector2 itemSize;
    private GameMenu gameMenu;

    public void Initialize(GameMenu gameMenu)
    {
    }
}
