/*
 * Runs the vertical board carousel. It creates one item per database entry, plus an optional ad
 * item, and sorts the items by Order. Through the panel's custom scroll callback it lays the items
 * on an arc around rotationCenter, scaling and fading each by its angle, and selects the item
 * nearest the centre. When the panel is not being dragged it eases to that item's slot. Up and
 * down buttons set scrollTarget, which Update steers toward. The first refresh and focus are
 * deferred to LateUpdate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuBoardsScrollList : MonoBehaviour {
	public UIScrollableHorizontalPanelBase scrollPanel;
	public GameObject itemPrefab;
	public MainMenuBoardsScrollItem adItem;
	public Transform rotationCenter;
	public AnimationCurve ScaleCurve;
	public AnimationCurve AlphaCurve;
	public Shader boardShader;

	/// <summary>
	/// Scroll distance between neighbouring items.
	/// </summary>
	const float ItemHeight = 0.5f;

	BoardDatabase database;
	List<MainMenuBoardsScrollItem> availableBoards;
	List<MainMenuBoardsScrollItem> items;

	GameMenu gameMenu;

	bool isRefreshed;
	float? scrollTarget;

	/// <summary>
	/// Items that have passed through the centre since the current drag began; used to detect a
	/// swipe across the whole list.
	/// </summary>
	HashSet<MainMenuBoardsScrollItem> selectedBoardsInOneSwipe;
	int lastSwipedBoardsCount;
	bool lastDragging;

	public void Initialize(GameMenu gameMenu) {
		this.gameMenu = gameMenu;

		this.database = gameMenu.Game.Director.boardDatabase;

		scrollPanel.CustomScrollLogic = ScrollLogic;

		isRefreshed = false;

		selectedBoardsInOneSwipe = new HashSet<MainMenuBoardsScrollItem> ();

		adItem.gameObject.SetActive (false);
	}

	public void Refresh() {
		// Only the first call builds items; later calls just add or remove the ad item from
		// availableBoards. The items list the scroll uses stays as the last RefreshBoards built
		// it.
		if (availableBoards == null) {
			CreateBoards ();
			RefreshBoards ();
		} else if (gameMenu.Game.Director.AdProviderManager.IsBoardTabVideoAvailable(true)) {
			if (!availableBoards.Contains (adItem)) {
				availableBoards.Add (adItem);
			}
			adItem.gameObject.SetActive (true);
		} else {
			if (availableBoards.Contains (adItem)) {
				availableBoards.Remove (adItem);
			}
			adItem.gameObject.SetActive (false);
		}
	}

	void LateUpdate() {
		// Workaround: we need this to do the first refresh in a way that avoids errors in panel initialization.
		if (isRefreshed) {
			return;
		}

		isRefreshed = true;

		Refresh ();

		if (items == null)
			return;
		if (scrollPanel.ScrollRoot != null) {
			// The content spans the first to the last item, for example 5 items give 0.5 * 5 - 0.5
			// = 2.0.
			scrollPanel.SetTotalContentSize (1, ItemHeight * items.Count - ItemHeight);
			if (boardLastFocused == null) {
				boardLastFocused = gameMenu.Game.Director.UserSettings.Boards.Current.Definition;
			}
			FocusBoard (boardLastFocused);
		}
	}

	// Get a list of all the boards, but in editor-order, so they appear as they were in the editor.
	void CreateBoards() {
		availableBoards = new List<MainMenuBoardsScrollItem>();

		// The prefab is deactivated so clones stay inactive until their sticker flag is set, then
		// each clone is activated before Initialize.
		itemPrefab.SetActive (false);
		for (int i = 0; i < database.entities.Count; i++) {
			GameObject itemObject = (GameObject)GameObject.Instantiate (itemPrefab);
			MainMenuBoardsScrollItem item = itemObject.GetComponent<MainMenuBoardsScrollItem> ();
			if (item.saleSticker != null) {
				item.saleSticker.ApplyParametersAsDefault = false;
			}
			itemObject.SetActive (true);
			itemObject.transform.parent = transform;
			item.Initialize (gameMenu.Game.Director.UserSettings.Boards, database.entities [i], boardShader, gameMenu.Game.Director.ConfigurationManager);
			availableBoards.Add (item);
		}

		if (gameMenu.Game.Director.AdProviderManager.IsBoardTabVideoAvailable (true)) {
			availableBoards.Add (adItem);
			adItem.gameObject.SetActive (true);

			// Hackish!
			adItem.IsSelected = true;
			adItem.IsSelected = false;
		} else {
			adItem.gameObject.SetActive (false);
		}
	}

	// Get a list of the boards sorted by order.
	public void RefreshBoards() {
		items = new List<MainMenuBoardsScrollItem>(availableBoards);
		// Items without a definition, such as the ad item, sort to the front, so the ad item
		// becomes index 0.
		items.Sort(delegate(MainMenuBoardsScrollItem x, MainMenuBoardsScrollItem y) {
			if (x.BoardDefinition == null)
				return -1;
			if (y.BoardDefinition == null)
				return 1;
			return x.BoardDefinition.Order.CompareTo(y.BoardDefinition.Order);
		});

		for (int i = 0; i < items.Count; i++) {
			MainMenuBoardsScrollItem item = items [i];
			item.UpdateUI ();
		}
		if (scrollPanel.ScrollRoot != null) {
			scrollPanel.SetTotalContentSize (1, ItemHeight * items.Count - ItemHeight);
		}
	}

	void ScrollLogic(ref Vector2 scrollOffset, bool isDragging) {
		if (items == null)
			return;
		if (items.Count == 0)
			return;
		Vector3 panelOriginInScrollRoot = scrollPanel.ScrollRoot.transform.InverseTransformPoint (scrollPanel.transform.TransformPoint (Vector3.zero));
		// Scroll position counts in item steps; for example 0.75 / 0.5 rounds to index 2.
		float scrollPosition = panelOriginInScrollRoot.y - scrollPanel.size.y * 0.5f;
		int selectedIndex = Mathf.RoundToInt (scrollPosition / ItemHeight);
		float distToCenter = -rotationCenter.localPosition.x;
		for (int i = 0; i < items.Count; i++) {
			// Each item step is 15 degrees. At scrollPosition 0.75, item 1 sits at 7.5 degrees and
			// item 3 at -22.5.
			float angleFromCenter = (scrollPosition / ItemHeight) * 15.0f - (i) * 15.0f;

			items [i].transform.localScale = Vector3.Lerp (Vector3.one * 0.85f, Vector3.one * 1.4f, ScaleCurve.Evaluate (angleFromCenter));
			// Items whose angle is strictly inside ±45 degrees, fewer than three steps from the
			// centre, are shown; only those get an alpha update.
			bool visible = angleFromCenter < 45 && angleFromCenter > -45;
			items [i].gameObject.SetActive (visible);
			if (visible) {
				float alpha = AlphaCurve.Evaluate (angleFromCenter);
				items [i].Alpha = alpha;
			}
			float angle = -90 + angleFromCenter;
			float angleCenterToItemInRad = -Mathf.Deg2Rad * angle;
			// For the centred item, angle is -90, so sin is 1 and cos is 0. The item lands at
			// rotationCenter plus (-rotationCenter.x, 0), that is x = 0, with z rotation 45 - 45 =
			// 0.
			items [i].transform.localPosition = rotationCenter.transform.localPosition + new Vector3 (Mathf.Sin (angleCenterToItemInRad) * distToCenter, Mathf.Cos (angleCenterToItemInRad) * distToCenter, 0);
			items [i].transform.localRotation = Quaternion.Euler (0, 0, 45 + angle * 0.5f);
		}
		selectedIndex = Mathf.Clamp (selectedIndex, 0, items.Count - 1);
		SelectedItem = items[selectedIndex];

		selectedBoardsInOneSwipe.Add (selectedItem);
		// The event is checked only when the set grows, so it fires at most once per new item, and
		// only once both the first and last items have been centred.
		if (lastSwipedBoardsCount != selectedBoardsInOneSwipe.Count) {
			lastSwipedBoardsCount = selectedBoardsInOneSwipe.Count;
			if (selectedBoardsInOneSwipe.Contains (items [0]) && selectedBoardsInOneSwipe.Contains (items [items.Count-1])) {
				gameMenu.Game.Director.GameEventManager.FireEvent (GameEventType.FlipAllBoardsInOneSwipe);
			}
		}

		if (!isDragging) {
			Vector2 realTarget = new Vector2 (-scrollPanel.size.x * 0.5f, -scrollPanel.size.y * 0.5f - selectedIndex * ItemHeight);
			// Snapping takes over only after the panel has nearly stopped. It blends the y speed
			// toward a tenth of the remaining distance to the selected slot.
			if (scrollPanel.Speed.magnitude < 0.1f) {
				Vector2 speed = scrollPanel.Speed;
				speed.y = Mathf.Lerp (speed.y, (realTarget.y - scrollOffset.y) * 0.1f, 10 * Time.deltaTime);
				scrollPanel.Speed = speed;
			}
		} else {
			// A new drag begins a new swipe count; the set is not cleared when a drag ends, so
			// inertia still adds items.
			if (!lastDragging) {
				selectedBoardsInOneSwipe.Clear ();
			}
			// Dragging cancels button-driven scrolling.
			scrollTarget = null;
		}
		lastDragging = isDragging;
	}

	public event Action<MainMenuBoardsScrollList> SelectedItemChanged;
	MainMenuBoardsScrollItem selectedItem;
	public MainMenuBoardsScrollItem SelectedItem {
		get { return selectedItem; }
		set { 
			// Deselects the old item before selecting the new one; assigning the same item raises
			// no event.
			if (selectedItem == value)
				return;
			if (selectedItem != null) {
				selectedItem.IsSelected = false;
			}
			selectedItem = value;
			selectedItem.IsSelected = true;
			if (SelectedItemChanged != null)
				SelectedItemChanged (this);
		}
	}

	BoardDefinition boardLastFocused;

	public void FocusBoard(BoardDefinition definition) {
		boardLastFocused = definition;
		scrollTarget = null;
		Refresh ();
		if (scrollPanel.ScrollRoot == null)
			return;
		for (int i = 0; i < items.Count; i++) {
			// Jumps the scroll root straight to the matching item with no animation. An unknown
			// definition changes nothing apart from the Refresh.
			if (items [i].BoardDefinition == definition) {
				Vector3 pos = scrollPanel.ScrollRoot.localPosition;
				pos.y = -i * ItemHeight;
				scrollPanel.ScrollRoot.localPosition = pos;
				SelectedItem = items [i];
				break;
			}
		}
	}

	void Update() {
		if (scrollTarget != null) {
			Vector2 speed = scrollPanel.Speed;
			// Pushes scroll speed toward the button target; a drag or a focus clears the target.
			speed.y = Mathf.Lerp (speed.y, (scrollTarget.Value - scrollPanel.ScrollRoot.transform.localPosition.y) * 0.4f, 40 * Time.deltaTime);
			scrollPanel.Speed = speed;
		}
	}

	void DownButton(UIEvent e) {
		int crtIndex = items.IndexOf (selectedItem);
		// At the first item, target is -1 and nothing happens. With no item selected, IndexOf
		// gives -1 here, so the button does nothing.
		int target = crtIndex - 1;
		if (target >= 0) {
			scrollTarget = -scrollPanel.size.y * 0.5f - target * ItemHeight;
		}
	}

	void UpButton(UIEvent e) {
		int crtIndex = items.IndexOf (selectedItem);
		// At the last item nothing happens. With no item selected, IndexOf gives -1, so the target
		// becomes item 0.
		int target = crtIndex + 1;
		if (target < items.Count) {
			scrollTarget = -scrollPanel.size.y * 0.5f - target * ItemHeight;
		}
	}
}
