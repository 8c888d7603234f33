/*
 * Lists a character's outfits in a grid and reports the player's choice. DoDialog destroys any
 * previous items, builds one per outfit from the hidden prefab, sorts them by minimum rank and
 * lays them out five per row. Selecting or buying an item, or closing, marks the view finished and
 * passes the item, or null on close, to the stored callback. ArrangeRects is a separate static
 * helper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class OutfitsView : View, IGameView
{
	public GameObject itemPrefab;

	public UIContainer itemsArea;

	private GameMenu gameMenu;

	private List<OutfitsViewItem> items;

	private Character currentCharacter;

	private bool exit;

	private SelectionHandler selectionCallback;

	public void Initialize(GameMenu gameMenu)
	{
		// The prefab stays inactive so that only the clones made by CreateItem appear.
		itemPrefab.gameObject.SetActive(false);
		this.gameMenu = gameMenu;
		items = new List<OutfitsViewItem>();
		exit = false;
	}

	public bool Finished
	{
		get
		{
			return exit;
		}
	}

	private void CloseClicked(UIEvent e)
	{
		exit = true;
		if (selectionCallback != null)
		{
			selectionCallback(null);
		}
	}

	public void DoDialog(Character character, CharacterDefinition definition, SelectionHandler selectionCallback)
	{
		this.selectionCallback = selectionCallback;
		exit = false;
		currentCharacter = character;
		ClearItems();
		for (int i = 0; i < definition.Outfits.Count; i++)
		{
			CreateItem(definition.Outfits[i]);
		}
		// Sorting happens after creation, so the grid follows rank order rather than definition
		// order.
		items.Sort((OutfitsViewItem a, OutfitsViewItem b) => a.Outfit.MinimumRank.CompareTo(b.Outfit.MinimumRank));
		AlignItems();
	}

	private void ClearItems()
	{
		// Handlers are detached and textures released before each object is destroyed, so old
		// items can no longer call back.
		for (int i = 0; i < items.Count; i++)
		{
			items[i].OnBought -= HandleOnBought;
			items[i].OnSelected -= HandleOnSelected;
			items[i].Remove();
			UnityEngine.Object.Destroy(items[i].gameObject);
		}
		items.Clear();
	}

	private OutfitsViewItem CreateItem(CharacterDefinition.Outfit outfit)
	{
		GameObject obj = (GameObject)UnityEngine.Object.Instantiate(itemPrefab);
		obj.SetActive(true);
		OutfitsViewItem component = obj.GetComponent<OutfitsViewItem>();
		component.button.collider.enabled = true;
		component.OnBought += HandleOnBought;
		component.OnSelected += HandleOnSelected;
		// With no character, no item is marked selected.
		component.Initialize(gameMenu, currentCharacter, outfit, currentCharacter == null ? false : outfit.ID == currentCharacter.CurrentOutfitID);
		component.transform.parent = itemsArea.transform;
		component.transform.localScale = Vector3.one;
		items.Add(component);
		return component;
	}

	private void HandleOnSelected(OutfitsViewItem item)
	{
		exit = true;
		if (selectionCallback != null)
		{
			selectionCallback(item);
		}
	}

	private void HandleOnBought(OutfitsViewItem item)
	{
		exit = true;
		if (selectionCallback != null)
		{
			selectionCallback(item);
		}
	}

	private void AlignItems()
	{
		if (items.Count == 0)
		{
			return;
		}
		// Cells split the area evenly: 12 items give 5 columns and 3 rows, each cell a fifth of
		// the width and a third of the height.
		Vector2 halfSize = itemsArea.size * 0.5f;
		int columns = 5;
		int rows = Mathf.CeilToInt((float)items.Count / columns);
		Vector2 cellSize = new Vector2(itemsArea.size.x / columns, itemsArea.size.y / rows);
		for (int i = 0; i < items.Count; i++)
		{
			int column = i % columns;
			// i / columns is already integer division, so the floor changes nothing.
			int row = Mathf.FloorToInt(i / columns);
			// Positions are measured from the area's centre. Each item's left edge sits at its
			// column's left edge and its top edge at its row's top edge, offset by half the item's
			// own size.
			Vector3 localPosition = new Vector3(column * cellSize.x - halfSize.x + items[i].container.size.x * 0.5f, itemsArea.size.y - row * cellSize.y - halfSize.y - items[i].container.size.y * 0.5f, 0f);
			items[i].transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Splits a rect into about a square grid; a short last row is stretched across the full width.
	/// For 7: 3 columns, 2 full rows, then 1 rect 3 rows down of full width. numWindows must be
	/// positive, since 0 makes columns zero and divides by it.
	/// </summary>
	public static List<Rect> ArrangeRects(Rect original, int numWindows)
	{
		int columns = (int)Mathf.Ceil(Mathf.Sqrt(numWindows));
		int fullRows = numWindows / columns;
		int leftover = numWindows % columns;
		float width = original.width / columns;
		// Height divides by the row count, counting a short last row: 4 windows give 2 columns and
		// 2 rows of half height; 7 give three rows of a third each.
		float height = original.height / ((leftover == 0) ? fullRows : (fullRows + 1));
		List<Rect> rects = new List<Rect>();
		int i;
		for (i = 0; i < fullRows; i++)
		{
			for (int j = 0; j < columns; j++)
			{
				rects.Add(new Rect(original.x + j * width, original.y + i * height, width, height));
			}
		}
		if (leftover > 0)
		{
			float lastRowWidth = original.width / leftover;
			for (int k = 0; k < leftover; k++)
			{
				// i equals fullRows here, so the last row sits just below the full ones.
				rects.Add(new Rect(original.x + k * lastRowWidth, original.y + i * height, lastRowWidth, height));
			}
		}
		return rects;
	}

	public delegate void SelectionHandler(OutfitsViewItem selectedItem);
}
