/*
 * Puts a character's skin model under a pivot and attaches the chosen board to it. A skateboard
 * prefab instance goes under the skin's board bone and the skateboard animations load. For a
 * scooter, only the instance's first child is kept: it goes under the skin's animation object,
 * becomes the skin's scooterTransform, and the scooter animations load.
 */
using UnityEngine;

public class GamePlayerSkinner : MonoBehaviour 
{
	public Transform pivot;
	public GamePlayerSkin skin { get; private set; }

	// fields
	private GameObject board;
	private GameObject scooterRoot;
	
	// other methods
	public void CreateSkin(CharacterDefinition character)
	{
		// The skin is the character definition's own model, not a copy, moved under the pivot with
		// its local transform reset.
		this.skin = character.SkinModel;
		this.skin.transform.parent = this.pivot;
		this.skin.transform.localPosition = Vector3.zero;
		this.skin.transform.localRotation = Quaternion.identity;
		this.skin.transform.localScale = Vector3.one;
		this.skin.gameObject.SetActive(true);
	}

	public void CreateBoard(BoardDefinition boardDefinition)
	{
		// Destroys any board or scooter left from an earlier call before the new one is created.
		this.RemoveBoard();

		this.board = (GameObject)Instantiate(boardDefinition.prefab);
		if (boardDefinition.boardClass == BoardDefinition.BoardClass.Skateboard)
		{
			this.board.transform.parent = this.skin.boardTransform;
			this.board.transform.localPosition = Vector3.zero;
			this.board.transform.localRotation = Quaternion.identity;
			this.board.transform.localScale = Vector3.one;
			this.skin.boardTransform.gameObject.SetActive(true);
			this.skin.scooterTransform = null;
			this.skin.LoadAnimations("Skateboard");
		}
		else
		{
			// The first child is reparented before the rest of the instance is destroyed, so it
			// survives. The skin's OnLateUpdate then moves it along with the root and board.
			this.scooterRoot = this.board.transform.GetChild(0).gameObject;
			this.scooterRoot.transform.parent = this.skin.animation.transform;
			this.skin.scooterTransform = this.scooterRoot.transform;
			this.skin.boardTransform.gameObject.SetActive(false);
			this.skin.LoadAnimations("Scooter");
			GameObject.Destroy(this.board);
		}
	}

	public void RemoveBoard()
	{
		if (this.board != null)
		{
			GameObject.Destroy(this.board);
		}
		if (this.scooterRoot != null)
		{
			GameObject.Destroy(this.scooterRoot);
		}
	}

	public void SetBoardVisible(bool visible)
	{
		if (this.board != null)
		{
			this.board.SetActive(visible);
		}
		if (this.scooterRoot != null)
		{
			this.scooterRoot.SetActive(visible);
		}
		if (this.skin != null && this.skin.scooterTransform != null)
		{
			this.skin.scooterTransform.gameObject.SetActive(visible);
		}
	}
}
