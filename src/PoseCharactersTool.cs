/*
 * Poses one character on a board for display. Awake loads every skin and its "Skateboard"
 * animations, then picks the first character and the first board. That order matters, because the
 * board is only built by the CurrentBoard setter once a character exists. Each setter returns
 * early on an unchanged value, and both character and board changes reload the game animations and
 * play "MainMenuIdle".
 */
using UnityEngine;

public class PoseCharactersTool : MonoBehaviour
{
	public CharacterDatabase characterDatabase;
	public BoardDatabase boardDatabase;
	public GamePlayerSkinner skinner;

	private CharacterDefinition currentCharacter;
	private BoardDefinition currentBoard;
	private CharacterDefinition.Outfit currentOutfit;

	void Awake()
	{
		characterDatabase.LoadSkins();
        for (int i = 0; i < characterDatabase.entities.Count; i++)
        {
            characterDatabase.entities[i].SkinModel.LoadAnimations("Skateboard");
        }
		// Both databases must hold at least one entity.
		CurrentCharacter = characterDatabase.entities[0];
		CurrentBoard = boardDatabase.entities[0];
	}

	public CharacterDefinition CurrentCharacter
	{
		get
		{
			return currentCharacter;
		}
		set
		{
			if (currentCharacter == value)
			{
				return;
			}

			// The old skin is hidden and detached from its parent before the new one is built.
			if (currentCharacter != null)
			{
				currentCharacter.SkinModel.gameObject.SetActive (false);
				currentCharacter.SkinModel.transform.parent = null;
                
			}
			
			currentCharacter = value;
            
			if (currentCharacter != null)
			{
                
				skinner.CreateSkin (currentCharacter);
                currentCharacter.SkinModel.Shadow.gameObject.SetActive(false);
				if (currentBoard != null)
				{
					skinner.CreateBoard (currentBoard);
				}
                currentCharacter.SkinModel.animationPlayer.UnloadGameAnimations();
                currentCharacter.SkinModel.animationPlayer.LoadGameAnimations();
                currentCharacter.SkinModel.animationPlayer.Play(currentCharacter.SkinModel.animationPlayer.GetAnimation("MainMenuIdle"), false, 0);
				// The last outfit is applied by default, so every character needs at least one.
				CurrentOutfit = currentCharacter.Outfits[currentCharacter.Outfits.Count - 1];
			}
		}
	}
	
	public BoardDefinition CurrentBoard
	{
		get
		{
			return currentBoard;
		}
		set
		{
			if (currentBoard == value)
			{
				return;
			}
			
			currentBoard = value;

			if (currentCharacter != null)
			{
				if (currentBoard != null)
				{
					skinner.CreateBoard (currentBoard);
				}
				else
				{
					// Clearing the board removes it from the current skin.
					skinner.RemoveBoard();
				}
                currentCharacter.SkinModel.animationPlayer.UnloadGameAnimations();
                currentCharacter.SkinModel.animationPlayer.LoadGameAnimations();
                currentCharacter.SkinModel.animationPlayer.Play(currentCharacter.SkinModel.animationPlayer.GetAnimation("MainMenuIdle"), false, 0);
			}
		}
	}
	
	public CharacterDefinition.Outfit CurrentOutfit
	{
		get
		{
			return currentOutfit;
		}
		set
		{
			if (currentOutfit == value)
			{
				return;
			}

			// Without a character the outfit is ignored, and currentOutfit keeps its old value.
			if (currentCharacter == null)
			{
				return;
			}

			currentOutfit = value;
			currentCharacter.SkinModel.ApplyOutfit (currentOutfit);
		}
	}
}
