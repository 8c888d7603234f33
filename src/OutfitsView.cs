using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Outfit picker grid for one character; finishes on close, selection or purchase.
/// </summary>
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
		// The prefab is only a template for Instantiate and stays hidden itself.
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

	/// <summary>
	/// Close reports a null selection so the caller can tell it apart from a pick.
	/// </summary>
	private void CloseClicked(UIEvent e)
	{
		exit = true;
		if (selectionCallback != null)
		{
			selectionCallback(null);
		}
	}

	/// <summary>
	/// Rebuilds the whole grid on every call, listing outfits by ascending minimum rank.
	/// </summary>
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
		items.Sort((OutfitsViewItem a, OutfitsViewItem b) => a.Outfit.MinimumRank.CompareTo(b.Outfit.MinimumRank));
		AlignItems();
	}

	/// <summary>
	/// Handlers are detached and textures released before destroying, so a destroyed item never
	/// fires back into this view.
	/// </summary>
	private void ClearItems()
	{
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
		// With no character, no outfit is marked as current.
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

	/// <summary>
	/// Five columns, with row count rounded up; for 7 items: 2 rows, item 6 goes in column 1 of row
	/// 1. Rows are laid out from the top edge of the area downwards.
	/// </summary>
	private void AlignItems()
	{
		if (items.Count == 0)
		{
			return;
		}
		Vector2 vector = itemsArea.size * 0.5f;
		Vector3 vector2 = itemsArea.transform.localPosition;
		int num = 5;
		int num2 = Mathf.CeilToInt((float)items.Count / num);
		Vector2 vector3 = new Vector2(itemsArea.size.x / num, itemsArea.size.y / num2);
		for (int i = 0; i < items.Count; i++)
		{
			int num3 = i % num;
			// i / num is already integer division, so the floor changes nothing.
			int num4 = Mathf.FloorToInt(i / num);
			Vector3 localPosition = new Vector3((float)num3 * vector3.x - vector.x + items[i].container.size.x * 0.5f, itemsArea.size.y - (float)num4 * vector3.y - vector.y - items[i].container.size.y * 0.5f, 0f);
			items[i].transform.localPosition = localPosition;
		}
	}

	/// <summary>
	/// Splits a rect into about a square grid; a short last row is stretched across the full width.
	/// For 7: 3 columns, 2 full rows, then 1 rect 3 rows down of full width. numWindows must be
	/// positive, since 0 makes num zero and divides by it.
	/// </summary>
	public static List<Rect> ArrangeRects(Rect original, int numWindows)
	{
		int num = (int)Mathf.Ceil(Mathf.Sqrt((float)numWindows));
		int num2 = numWindows / num;
		int num3 = numWindows % num;
		float width = original.width / (float)num;
		float height = original.height / (float)((num3 == 0) ? num2 : (num2 + 1));
		List<Rect> list = new List<Rect>();
		int i;
		for (i = 0; i < num2; i++)
		{
			for (int j = 0; j < num; j++)
			{
				list.Add(new Rect(original.x + (float)j * width, original.y + (float)i * height, width, height));
			}
		}
		if (num3 > 0)
		{
			float width2 = original.width / (float)num3;
			for (int k = 0; k < num3; k++)
			{
				list.Add(new Rect(original.x + (float)k * width2, original.y + (float)i * height, width2, height));
			}
		}
		return list;
	}

	public delegate void SelectionHandler(OutfitsViewItem selectedItem);
}
