/*
 * Shows one board in the main-menu carousel. Initialize clones the board prefab under the
 * skateboard or scooter parent and gives every mesh in it one shared material built from the
 * supplied shader. It also records the managers that later decide purchase state and stickers.
 * Changing IsSelected starts a select or idle routine on a manually stepped fiber, and Update
 * advances that fiber once per frame. Alpha fades the shared material and the item's widgets
 * together.
 */
using UnityEngine;
using System.Collections;

public class MainMenuBoardsScrollItem : MonoBehaviour {
	public Transform boardParent;
	public Transform scooterParent;
	public GameObject boardObject;

	public GameObject purchasedPivot;
	public GameObject notPurchasedPivot;
	public Instantiator2 saleSticker;
	public GameObject newSticker;

	Material material;
	public UIWidget[] widgets;

	/// <summary>
	/// Created on the first real selection change; it only moves when Update calls Step.
	/// </summary>
	Fibers.Fiber animationFiber;

	public BoardDefinition BoardDefinition { get; private set; }

	Vector3 initAngle;
	Vector3 lastAngle;

	/// <summary>
	/// Starts true so that Initialize can force a true-to-false change that starts the idle
	/// animation.
	/// </summary>
	bool isSelected = true;
	public bool IsSelected { 
		get { return isSelected; } 
		set { 
			if (isSelected != value) {
				isSelected = value;
				// An item without a definition, such as one never initialized, stores the flag but
				// never animates.
				if (BoardDefinition == null) {
					return;
				}
				if (animationFiber == null) {
					animationFiber = new Fibers.Fiber (Fibers.FiberBucket.Manual);
				}
				if (isSelected) {
					animationFiber.Start (BoardDefinition.boardClass == BoardDefinition.BoardClass.Skateboard ? AnimateSelectCr() : AnimateSelectCr_scooter());
				} else {
					animationFiber.Start (BoardDefinition.boardClass == BoardDefinition.BoardClass.Skateboard ? AnimateIdleCr() : AnimateIdleCr_scooter());
				}
			}
		} 
	}

	void Update () {
		if (animationFiber != null) {
			animationFiber.Step ();
		}
	}

	ConfigurationManager configurationManager;
	BoardManager boardManager;
	public void Initialize(BoardManager boardManager, BoardDefinition boardDefinition, Shader boardShader, ConfigurationManager configurationManager) {
		this.BoardDefinition = boardDefinition;
		boardObject = (GameObject)Instantiate (boardDefinition.prefab);
		boardObject.transform.parent = boardDefinition.boardClass == BoardDefinition.BoardClass.Skateboard ? boardParent : scooterParent;
		boardObject.transform.localPosition = Vector3.zero;
		boardObject.transform.localRotation = Quaternion.identity;
		boardObject.transform.localScale = Vector3.one;

		// The transform was just reset to identity, so this holds zero angles;
		// SnapToInitialAngleCr eases back to it.
		initAngle = boardObject.transform.localEulerAngles;

		material = new Material (boardShader);
		NGUITools.SetLayer (boardObject, gameObject.layer);
		// Copies only the first renderer's material and texture, then breaks. With no renderers,
		// the material keeps the shader defaults.
		MeshRenderer[] renderers = boardObject.GetComponentsInChildren<MeshRenderer> (true);
		for (int i = 0; i < renderers.Length; i++) {
			material.CopyPropertiesFromMaterial (renderers [i].sharedMaterial);
			material.mainTexture = renderers [i].sharedMaterial.mainTexture;
			break;
		}
		// All renderers now share one material, so the Alpha setter fades the whole board through
		// a single colour change.
		for (int i = 0; i < renderers.Length; i++) {
			renderers [i].sharedMaterial = material;
		}
		this.boardManager = boardManager;
		this.configurationManager = configurationManager;

		// Setting the field first makes the property see a change and start the idle routine.
		isSelected = true;
		IsSelected = false;
	}

	public bool IsPurchased {
		get {
			// A board counts as purchased when the board manager returns an entity for its
			// definition.
			return boardManager.GetEntityFromDefinition (BoardDefinition) != null;
		}
	}

	public void UpdateUI() {
		if (purchasedPivot == null || notPurchasedPivot == null) {
			return;
		}
		purchasedPivot.SetActive (IsPurchased);
		notPurchasedPivot.SetActive (!IsPurchased);

		// Sale and new stickers are refreshed only for boards not yet bought; bought boards keep
		// their previous sticker state.
		if (!IsPurchased) {
			UpdateSaleSticker ();
			UpdateNewSticker ();
		}
	}

	public float Alpha {
		set {
			// Does nothing before Initialize has built the material.
			if (material == null)
				return;
			Color color = Color.white;
			color.a = value;
			material.color = color;
			for (int i = 0; i < widgets.Length; i++) {
				widgets [i].alpha = value;
			}
		}
	}

	IEnumerator AnimateSelectCr() {
		if (boardObject == null)
			yield break;

		// Spins the board once, from 0 to 360 degrees over 0.3 s. X and Y are taken from the
		// item's own transform, not from the board.
		float totalTime = 0.3f;
		float crtTime = 0;
		boardObject.transform.localPosition = Vector3.zero;
		boardObject.transform.localRotation = Quaternion.identity;
		boardObject.transform.localScale = Vector3.one;
		while (crtTime < totalTime) {
			crtTime += Time.deltaTime;
			float val = Mathf.Lerp (0, 360, crtTime / totalTime);
			lastAngle.z = val;
			Vector3 euler = transform.localEulerAngles;
			boardObject.transform.localRotation = Quaternion.Euler(euler.x, euler.y, val);
			yield return null;
		}
		// Keeps turning at 20 degrees per second while selected. The 180 wrap turns the 360 left
		// by the spin into about 0 on the first step, which keeps the angle in the -180..180
		// range.
		while (IsSelected) {
			lastAngle.z += 20.0f * Time.deltaTime;
			if (lastAngle.z > 180) {
				lastAngle.z -= 360;
			}
			boardObject.transform.localRotation = Quaternion.Euler(lastAngle);
			yield return 0;
		}
	}

	IEnumerator SnapToInitialAngleCr() {

		float totalTime = 0.1f;
		float crtTime = 0;
		Vector3 startAngle = lastAngle;
		while (crtTime < totalTime) {
			crtTime += Time.deltaTime;
			// Eases from wherever the last animation stopped back to initAngle over 0.1 s.
			lastAngle = Vector3.Lerp (startAngle, initAngle, crtTime /  totalTime);
			boardObject.transform.localRotation = Quaternion.Euler(lastAngle);
			yield return null;
		}
	}

	IEnumerator AnimateIdleCr() {
		if (boardObject == null)
			yield break;
		yield return SnapToInitialAngleCr ();
		// Selection is checked only between full flicker cycles, so a cycle in progress plays to
		// its end.
		while (!IsSelected) {
			yield return FlickerCr ();
		}
	}

	IEnumerator FlickerCr () {
		// One cycle tilts 0 to 5 degrees over 0.6 s, then 5 to -5 over 1.2 s, then -5 to 0 over
		// 0.6 s, 2.4 s in all.
		float amplitude = 5;
		float totalTime = 0.6f;
		float crtTime = 0;
		while (crtTime < totalTime) {
			crtTime += Time.deltaTime;
			float val = Mathf.Lerp (0, amplitude, crtTime / (totalTime));
			lastAngle.z = val;
			Vector3 euler = transform.localEulerAngles;
			boardObject.transform.localRotation = Quaternion.Euler(euler.x, euler.y, val);
			yield return null;
		}
		crtTime = 0;
		while (crtTime < 2 * totalTime) {
			crtTime += Time.deltaTime;
			float val = Mathf.Lerp (amplitude, -amplitude, crtTime / (2 * totalTime));
			lastAngle.z = val;
			Vector3 euler = transform.localEulerAngles;
			boardObject.transform.localRotation = Quaternion.Euler(euler.x, euler.y, val);
			yield return null;
		}
		crtTime = 0;
		while (crtTime < totalTime) {
			crtTime += Time.deltaTime;
			float val = Mathf.Lerp (-amplitude, 0, crtTime / (totalTime));
			lastAngle.z = val;
			Vector3 euler = transform.localEulerAngles;
			boardObject.transform.localRotation = Quaternion.Euler(euler.x, euler.y, val);
			yield return null;
		}
	}

	/// <summary>
	/// Scooters have empty routines and stay still in both states.
	/// </summary>
	IEnumerator AnimateSelectCr_scooter() {
		yield break;
	}

	IEnumerator AnimateIdleCr_scooter() {
		yield break;
	}

	void UpdateSaleSticker() {
		InAppProductTactileInfo info = configurationManager.Config.FindInAppProductInfoFromPartialId (BoardDefinition.PartialIAPIdentifier);

		// Shown only when the configuration has in-app info for this board's partial identifier
		// and that info carries a sale.
		saleSticker.gameObject.SetActive(info != null && info.OnSale != null);
	}

	void UpdateNewSticker() {
		newSticker.SetActive (BoardDefinition.Price.IsNew);
	}
}
