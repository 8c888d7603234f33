/*
 * Keeps the game reference for the "other" shop page along with its item prefabs and scroll panel.
 */
using UnityEngine;
using Fibers;
using P31;

public class OtherBuy : MonoBehaviour
{
    private Game game;

    public GameObject itemPrefab;

    public GameObject itemSplitterPrefab;

    public UIScrollableHorizontalPanelBase scrollPanel;

    public void Initialize(Game game)
    {
        this.game = game;
    }

    void TabShown()
    {
        
    }
}
