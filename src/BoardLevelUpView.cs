/*
 * Shows the upgrade screen for a board that just gained a level. Show spawns the board model the
 * same way as the unlock screen. It then fills the board's own modifier against its value at level
 * 24. When other boards share its type, it also fills the type-wide bonus against the type total;
 * otherwise it shows the board's special ability. CenterLabels lays each value/total label pair
 * side by side. Update steps a manually driven fiber, and CloseClicked destroys the spawned board
 * and terminates the fiber.
 */
using UnityEngine;
using System;
using System.Collections;
using Fibers;

public class BoardLevelUpView : View, IGameView
{
	
	
	public UILabel upgradeTitle;
	public UILabel levelLabel;
	
	public ParticleSystem confetti;
	public Transform boardPivot;
	public Transform scooterPivot;
	
	public UILabel boardNameLabel;

	public UILabel boardValueLabel;
	public UILabel boardTotalLabel;

	public UILabel typeValueLabel;
	public UILabel typeTotalLabel;

	public GameObject normalPivot;
	public GameObject specialPivot;

	public UILabel specialAbilityLabel;

	[Serializable]
	public class TypePivot
	{
		public string name;
		public GameObject pivot;
	}

	public TypePivot[] types;

	/// <summary>
	/// Enables exactly the pivot whose name matches and disables every other one; with no match,
	/// all pivots are hidden.
	/// </summary>
	public void ActivateTypePivot(string name)
	{
		for(int i=0;i<types.Length;i++)
			types[i].pivot.SetActive(types[i].name == name);
	}

	Game game;
	Fiber flowFiber;
	GameObject boardObject;
	
	bool finished;

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
		// Manual bucket: the fiber only advances when Update calls Step.
		flowFiber = new Fiber(FiberBucket.Manual);
	}

	void Update()
	{
		if(flowFiber != null)
			flowFiber.Step();
	}

	public void Show(Board board, int upgradePrice)
	{
		this.finished = false;
		upgradeTitle.text = string.Format(NGUILocalization.Get("ITEM_UPGRADED"),board.Definition.NameCN);

		// The shown level is one-based, so a board at Level 2 displays "3".
		levelLabel.text = (board.Level + 1).ToString();

		game.Director.Sounds.levelUp.Play();

		confetti.Stop();
		confetti.time = 0f;
		confetti.Simulate(0.001f);
		confetti.Play();

		boardObject = (GameObject)Instantiate(board.Definition.prefab);
		boardObject.transform.parent = board.Definition.boardClass == BoardDefinition.BoardClass.Skateboard ? boardPivot : scooterPivot;
		boardObject.transform.localScale = Vector3.one;
		boardObject.transform.localPosition = Vector3.zero;
		boardObject.transform.localRotation = Quaternion.identity;
		
		NGUITools.SetLayer(boardObject.gameObject, this.gameObject.layer);
		boardObject.gameObject.SetActive(true);

		boardNameLabel.text = board.Definition.NameCN;

		var typeName = board.Definition.boardType.ModifierType.LocalizedName().ToUpper();

		// Generic board bonus/total
		var bonus = board.Definition.GetModifierValue(game, board.Level);
		// The total is the same modifier evaluated at level 24 and is shown after a slash. Both
		// values are rounded up, e.g. 12.3 becomes 13%.
		var total = board.Definition.GetModifierValue(game, 24);

		boardValueLabel.text = string.Format("{0}%", Mathf.CeilToInt(bonus));
		boardTotalLabel.text = string.Format("/ {0}% {1}", Mathf.CeilToInt(total), typeName);

		CenterLabels(boardValueLabel, boardTotalLabel);

		// Check if board type is unique
		var typeCount = game.Director.boardDatabase.CountBoardsOfType(board.Definition);
		// A count of 0 or 1 means no other board shares this type, so the special-ability panel
		// replaces the type-bonus row.
		var isUnique = typeCount <= 1;

		normalPivot.SetActive(!isUnique);
		specialPivot.SetActive(isUnique);
		
		if(isUnique)
		{
			specialAbilityLabel.text = Language.Get(board.Definition.ability.ToString().ToUpper());
		}
		else
		{
			// Board type bonus/total
			var typeBonus = game.Director.UserSettings.Boards.GetModifierValueOfType(game, board.Definition);
			var typeTotal = game.Director.boardDatabase.GetModifierTotalOfType(game, board.Definition, 24);
			
			typeValueLabel.text = string.Format("{0}%" , Mathf.CeilToInt(typeBonus));
			typeTotalLabel.text = string.Format("/ {0}% {1}", Mathf.CeilToInt(typeTotal), typeName);
			
			CenterLabels(typeValueLabel, typeTotalLabel);

			ActivateTypePivot(board.Definition.boardType.Name);
		}

		flowFiber.Start(FlowLogic(board));
		flowFiber.Terminate();

		ControllerInputManager.Instance.RefreshGroups();
	}
	
	
	public bool Finished
	{
		get
		{
			return finished;
		}
	}
	
	void CloseClicked(UIEvent e)
	{
		if (finished)
			return;
		
		finished = true;
		confetti.Stop();
		


		// CLEANUP
		Destroy(boardObject);

		flowFiber.Terminate();
	}

	/// <summary>
	/// Jitters the transform around its starting local position each frame. The strength is lerped
	/// from start to end over duration. Each axis offset lies in [-1,1] times the strength and is
	/// scaled again by one random factor. Once the timer passes duration, the original position is
	/// restored exactly.
	/// </summary>
	IEnumerator Shake(Transform transform, float start, float end, float duration)
	{
		Vector3 position = transform.localPosition;
		float timer = 0f;

		while(true)
		{
			float shakeStrength = Mathf.Lerp(start, end, Mathf.Clamp01(timer / duration));

			Vector3 shake = new Vector3(
				-1f + UnityEngine.Random.value * 2f,
				-1f + UnityEngine.Random.value * 2f,
				-1f + UnityEngine.Random.value * 2f) * shakeStrength;

			transform.localPosition = position + shake * UnityEngine.Random.value;

			if(timer > duration)
				break;

			timer += Time.deltaTime;
			yield return null;
		}

		transform.localPosition = position;

	}

	IEnumerator FlowLogic(Board board)
	{
		yield return FiberHelper.Wait(0.3f);
	}

	/// <summary>
	/// Places two labels next to each other. label1 moves left by half of label2's width and label2
	/// moves right by half of label1's width, using world-scaled widths plus 0.1, with label2
	/// capped at its line width. For centre-pivoted labels of widths 40 and 60, this gives x = -30
	/// and 20. They meet at -10 and together span -50 to 50, centred.
	/// </summary>
	void CenterLabels(UILabel label1, UILabel label2)
	{
		Vector2 size1 = label1.font.CalculatePrintedSize(label1.text, label1.supportEncoding);
		Vector2 size2 = label2.font.CalculatePrintedSize(label2.text, label2.supportEncoding);

		size1.x *= label1.transform.lossyScale.x;
		size2.x *= label2.transform.lossyScale.x;
		size2.x = Mathf.Min(size2.x, label2.lineWidth * label2.transform.lossyScale.x);

		size1.x += 0.1f;
		size2.x += 0.1f;

		Vector3 pos1 = label1.transform.localPosition;
		Vector3 pos2 = label2.transform.localPosition;

		pos1.x = -size2.x / 2f;
		pos2.x = size1.x / 2f;

		label1.transform.localPosition = pos1;
		label2.transform.localPosition = pos2;
	}
}
