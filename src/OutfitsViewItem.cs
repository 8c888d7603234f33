/*
 * Shows one outfit tile with its name and thumbnail. An unlocked tile shows a selected marker; a
 * locked one shows a price or a rank requirement. Initialize stores the menu, character, outfit
 * and selection state, then draws the tile through RefreshUI, which also loads the thumbnail.
 * Clicking a locked tile starts one purchase at a time and, on success, redraws the tile and
 * raises OnBought; clicking an unlocked tile raises OnSelected. Remove releases the loaded
 * texture.
 */
using System;
using UnityEngine;

public class OutfitsViewItem : MonoBehaviour
{
	public UIButtonSimple button;

	public UIContainer container;

	public GameObject lockedPivot;

	public GameObject unlockedPivot;

	public GameObject coinsPivot;

	public GameObject bucksPivot;

	public GameObject iapPivot;

	public GameObject costPivot;

	public GameObject rankPivot;

	public UILabel coinsLabel;

	public UILabel bucksLabel;

	public UILabel iapLabel;

	public UILabel rankLabel;

	public GameObject selectedPivot;

	public TextureQuad textureQuad;

	public UILabel nameLabel;

	private GameMenu gameMenu;

	private bool isBuying;

	private GameObject characterObject;

	private Texture2D characterTexture;

	public CharacterDefinition.Outfit Outfit { get; private set; }

	public Character Character { get; private set; }

	public bool Selected { get; private set; }

	public bool IsUnlocked
	{
		get
		{
			// Without a character every outfit counts as locked, and Clicked ignores taps.
			if (Character == null)
			{
				return false;
			}
			return Outfit.IsUnlocked(Character, gameMenu.Game.Director.rankDatabase);
		}
	}

	public event Action<OutfitsViewItem> OnSelected;

	public event Action<OutfitsViewItem> OnBought;

	public void Initialize(GameMenu gameMenu, Character character, CharacterDefinition.Outfit outfit, bool selected)
	{
		this.gameMenu = gameMenu;
		Character = character;
		Outfit = outfit;
		Selected = selected;
		RefreshUI();
		isBuying = false;
	}

	public void RefreshUI()
	{
		bool isUnlocked = IsUnlocked;
		lockedPivot.SetActive(!isUnlocked);
		unlockedPivot.SetActive(isUnlocked);
		nameLabel.text = Language.Get(Outfit.Name);
		if (isUnlocked)
		{
			textureQuad.color = new Color(1f, 1f, 1f, 1f);
			selectedPivot.SetActive(Selected);
		}
		else
		{
			textureQuad.color = new Color(1f, 1f, 1f, 0.4f);
			// A minimum rank of zero or less shows the price; any positive rank shows the required
			// rank instead.
			bool showsPrice = Outfit.MinimumRank <= 0;
			costPivot.SetActive(showsPrice);
			rankPivot.SetActive(!showsPrice);
			if (showsPrice)
			{
				// Price kinds are tried in order of coins, bucks, then in-app product, and the
				// first one set wins. The in-app pivot stays hidden if no product info is found,
				// and if no kind is set the cost pivots keep their previous state.
				if (Outfit.Price.CoinPrice > 0)
				{
					coinsPivot.SetActive(true);
					bucksPivot.SetActive(false);
					iapPivot.SetActive(false);
					coinsLabel.text = Language.FormatNumber(Outfit.Price.CoinPrice);
				}
				else if (Outfit.Price.BucksPrice > 0)
				{
					coinsPivot.SetActive(false);
					bucksPivot.SetActive(true);
					iapPivot.SetActive(false);
					bucksLabel.text = Language.FormatNumber(Outfit.Price.BucksPrice);
				}
				else if (!string.IsNullOrEmpty(Outfit.PartialIAPIdentifier))
				{
					coinsPivot.SetActive(false);
					bucksPivot.SetActive(false);
					InAppProductTactileInfo inAppProductTactileInfo = gameMenu.Game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(Outfit.PartialIAPIdentifier);
					iapPivot.SetActive(inAppProductTactileInfo != null);
					if (inAppProductTactileInfo != null)
					{
						iapLabel.text = inAppProductTactileInfo.FormattedPrice;
					}
				}
			}
			else
			{
				rankLabel.text = Outfit.MinimumRank.ToString();
			}
		}
		CreateCharacter();
	}

	private void Clicked(UIEvent e)
	{
		if (Character == null)
		{
			return;
		}
		if (!IsUnlocked)
		{
			// isBuying blocks a second purchase while one is pending; the callback clears it
			// whether or not the purchase succeeded.
			if (isBuying)
			{
				return;
			}
			isBuying = true;
			gameMenu.Game.Director.characterDatabase.BuyOutfit(gameMenu.Game, Character, Outfit, delegate(bool succed)
			{
				isBuying = false;
				if (succed)
				{
					RefreshUI();
					if (this.OnBought != null)
					{
						this.OnBought(this);
					}
				}
				return;
			});
		}
		else if (this.OnSelected != null)
		{
			this.OnSelected(this);
		}
	}

	public void Remove()
	{
		characterObject = null;
		if (characterTexture != null)
		{
			Resources.UnloadAsset(characterTexture);
		}
		characterTexture = null;
	}

	private void CreateCharacter()
	{
		// The thumbnail is loaded from Resources under the Outfits folder by visual name plus
		// _thumb, and each RefreshUI loads it again.
		characterTexture = Resources.Load<Texture2D>("Outfits/" + Outfit.Visual + "_thumb");
		textureQuad.SetTexture(characterTexture);
	}
}
