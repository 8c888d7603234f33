/*
 * Draws one outfit card: a 3D preview of the character skin with the outfit's props and textures,
 * its name and rank, and the equip, equipped, buy or price widgets that fit the owned character's
 * state. UpdateUI is the entry point. It rebuilds the skin through SetCharacter and the props
 * through SetOutfit only when the definition or outfit reference changes, then sets textures and
 * widgets. Clicks go out as events: EquipClicked and Claimed carry the card itself, while
 * BuyClicked carries the character and outfit. A buy click is answered with a message instead
 * while the outfit is locked.
 */
using System;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class MainMenuOutfitItem : MonoBehaviour
{
	/// <summary>
	/// Raised with this card when the equip button is clicked.
	/// </summary>
	public event Action<MainMenuOutfitItem> EquipClicked = null;
	public delegate void BuyEventDelegate(Character character, CharacterDefinition.Outfit outfit);
	public event BuyEventDelegate BuyClicked = null;
	/// <summary>
	/// Raised when UpdateUI finds the outfit unlocked and the character's ClaimOutfit call returns
	/// true.
	/// </summary>
	public event Action<MainMenuOutfitItem> Claimed = null;

	public UILabel nameLabel = null;
	public UILabel abilityLabel = null;

	public GameObject lockedPivot = null;
	public GameObject unlockedPivot = null;
	public GameObject buyButton = null;
	public GameObject diamondsPivot = null;
	public UILabel diamondsLabel = null;
	public GameObject coinsPivot = null;
	public UILabel coinsLabel = null;
	public GameObject iapPivot = null;
	public UILabel iapLabel = null;
	public GameObject equipButton = null;

	
	public GameObject background = null;
	public UILabel levelLabel = null;

	public GameObject characterPivot = null;
	public GameObject rankPivot = null;
    public GameObject characterSkin = null;

    public Material normalMaterial = null;
    public Material greyedOutMaterial = null;

    public GameObject equippedPivot = null;
    
    public GameObject salePivot = null;
    public UILabel salePriceLabel = null;
    public UILabel saleOldPriceLabel = null;
    public GameObject saleIconBucks = null;
    public GameObject saleIconCoins = null;

	/// <summary>
	/// The definition whose skin was built last; it is compared by reference, so the same
	/// definition never rebuilds the skin.
	/// </summary>
	private CharacterDefinition lastCharacter = null;
	private Character currentCharacter = null;
	public Character CurrentCharacter { get { return this.currentCharacter; } }
	private CharacterDefinition currentCharacterDefinition = null;
	public CharacterDefinition CurrentCharacterDefinition { get { return this.currentCharacterDefinition; } }
	private CharacterDefinition.Outfit currentOutfit = null;
	public CharacterDefinition.Outfit CurrentOutfit { get { return this.currentOutfit; } }

	private AnimationPlayer animPlayer = null;
	private MaterialCollection materialCollection = null;

	/// <summary>
	/// Root transform of the current skin; SetOutfit searches below it for the bones that props
	/// attach to, so SetCharacter must run first.
	/// </summary>
	private Transform rootTransform = null;
	private Game game = null;
	
	/// <summary>
	/// Replaces the preview skin only for a different definition reference. The old skin is
	/// destroyed, and the definition's OutfitSkin is instantiated under characterPivot with a reset
	/// local transform. It then plays LevelUpIdle at time scale 1 and is moved onto this card's
	/// layer.
	/// </summary>
	private void SetCharacter(CharacterDefinition character)
	{
		if (System.Object.ReferenceEquals(character, this.lastCharacter))
			return;
		
		this.lastCharacter = character;
		
		if (this.characterSkin != null)
		{
			UnityEngine.Object.Destroy(this.characterSkin);
			this.characterSkin = null;
		}
		
		this.characterSkin = (GameObject)UnityEngine.Object.Instantiate(character.OutfitSkin);
		this.characterSkin.transform.parent = this.characterPivot.transform;
		this.characterSkin.transform.localScale = Vector3.one;
		this.characterSkin.transform.localPosition = Vector3.zero;
		this.characterSkin.transform.localRotation = Quaternion.identity;

		this.animPlayer = this.characterSkin.GetComponent<AnimationPlayer>();
		this.animPlayer.InitializeFromAlreadyLoadedDatabase(this.characterSkin.GetComponent<AnimationAligner>().gamePivot.parent.animation);
		this.animPlayer.Play(this.animPlayer.GetAnimation("LevelUpIdle"), false, 0f, false);
		this.animPlayer.TimeScale = 1f;
		this.materialCollection = this.characterSkin.GetComponent<MaterialCollection>();

		NGUITools.SetLayer(this.characterSkin, this.gameObject.layer);

		this.rootTransform = this.characterSkin.GetComponent<AnimationAligner>().rootPivot;
	}

	/// <summary>
	/// Depth-first search of t's descendants that returns the first transform with a matching name.
	/// Children are checked in index order, and each child's subtree is searched before the next
	/// sibling. Returns null when nothing matches and never tests t itself.
	/// </summary>
	private Transform FindTransform(Transform t, string name)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			if (child.name == name)
				return child;

			Transform childChild = FindTransform(child, name);
			if (childChild != null)
				return childChild;
		}

		return null;
	}
	
	private List<GameObject> currentOutfitProps = null;
	private CharacterDefinition.Outfit lastOutfit = null;

	/// <summary>
	/// Uses the same reference check as SetCharacter. It destroys the previous props, then
	/// instantiates each prop the database lists for outfit.Visual from Resources under
	/// OutfitProps. Each prop is attached at its BoneAttach bone with an identity local transform
	/// and takes that bone's layer. A null list leaves the outfit without props.
	/// </summary>
	private void SetOutfit(CharacterDefinition.Outfit outfit)
	{
		if (System.Object.ReferenceEquals(outfit, this.lastOutfit))
			return;
		
		this.lastOutfit = outfit;

		if (this.currentOutfitProps == null)
		{
			this.currentOutfitProps = new List<GameObject>();
		}
		for (int i = 0; i < this.currentOutfitProps.Count; ++i)
		{
			if (currentOutfitProps[i] != null)
			{
				GameObject.Destroy(this.currentOutfitProps[i]);
				this.currentOutfitProps[i] = null;
			}
		}

		this.currentOutfitProps.Clear();

		OutfitPropDatabase database = OutfitPropDatabase.GetDatabase();
		string[] props = database.GetOutfitProps(outfit.Visual);
		if (props != null)
		{
			for (int i = 0; i < props.Length; ++i)
			{
				GameObject outfitProp = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("OutfitProps/" + props[i]));
				OutfitProp prop = outfitProp.GetComponent<OutfitProp>();
				outfitProp.transform.parent = FindTransform(this.rootTransform, prop.BoneAttach);
				outfitProp.transform.localPosition = Vector3.zero;
				outfitProp.transform.localRotation = Quaternion.identity;
				outfitProp.transform.localScale = Vector3.one;

				NGUITools.SetLayer(outfitProp, outfitProp.transform.parent.gameObject.layer);

				currentOutfitProps.Add(outfitProp);
			}
		}
	}
	
	/// <summary>
	/// Sets the skin and outfit first, because the texture step below uses the materialCollection
	/// that SetCharacter fetched. A null character counts as neither unlocked nor equippable.
	/// </summary>
	public void UpdateUI(Game game, Character character, CharacterDefinition characterDefinition, CharacterDefinition.Outfit outfit, bool isNextOutfit, bool showBackground)
	{
		this.game = game;

		this.currentCharacter = character;
		
		this.SetCharacter(characterDefinition);
		this.SetOutfit(outfit);

		this.currentCharacterDefinition = characterDefinition;
		this.currentOutfit = outfit;
		
		// Only the definition named "Theo" treats the outfit name as a language key; every other
		// definition shows the name as stored.
		this.nameLabel.text = characterDefinition.Name == "Theo" ? Language.Get(outfit.Name) : outfit.Name;
		this.abilityLabel.text = string.Empty;
		
		this.levelLabel.text = outfit.MinimumRank.ToString ();
		
		this.background.SetActive(showBackground);

        bool isUnlocked = character == null ? false : outfit.IsUnlocked(character, this.game.Director.rankDatabase);

        bool texturesAvailable = true;
	    if (texturesAvailable) {
		    Texture2D outfitPreviewTexture = outfit.GetPreviewTexture ();

		    // Every base material gets the preview texture. Each additional material group loads
		    // its own thumbnail named from Visual and the group ID, so visual "Red" with ID "Hat"
		    // loads "Outfits/Red_Hat_thumb".
		    for (int i = 0; i < this.materialCollection.Materials.Length; ++i) {
			    this.materialCollection.Materials [i].mainTexture = outfitPreviewTexture;
		    }
		    if (this.materialCollection.additionalMaterials != null && this.materialCollection.additionalMaterials.Length > 0) {
			    for (int i = 0; i < this.materialCollection.additionalMaterials.Length; ++i) {
				    Texture2D tex = Resources.Load<Texture2D> ("Outfits/" + outfit.Visual + "_" + this.materialCollection.additionalMaterials [i].ID + "_thumb");
				    for (int j = 0; j < this.materialCollection.additionalMaterials [i].Materials.Length; ++j) {
					    this.materialCollection.additionalMaterials [i].Materials [j].mainTexture = tex;
				    }
			    }
		    }
	    }
        else {
		    for (int i = 0; i < this.materialCollection.Materials.Length; ++i) {
			    this.materialCollection.Materials [i] = greyedOutMaterial;
		    }
	    }

        // Because of the && order, ClaimOutfit is called only for an unlocked outfit with a
        // non-null character, and Claimed is raised only when that call returns true.
        if (isUnlocked && character.ClaimOutfit(outfit.ID) && this.Claimed != null)
        {
            this.Claimed(this);
        }
		
		this.rankPivot.SetActive(false);

        bool canBeEquipped = character == null ? false : outfit.CanBeEquipped(character, this.game.Director.rankDatabase);

		// The buy button starts visible only for an outfit that cannot be equipped and needs a
		// rank above 0; the price branches below can only hide it, not show it.
		this.buyButton.SetActive(!canBeEquipped && outfit.MinimumRank > 0);
        if (!canBeEquipped)
        {
            equipButton.SetActive(false);

            // Coins take precedence over bucks, then over an IAP identifier; with none of these
            // the buy button is hidden. For example, coins 0 and bucks 50 shows the diamonds
            // pivot.
            if (outfit.Price.CoinPrice > 0)
            {
                coinsPivot.SetActive(true);
                diamondsPivot.SetActive(false);
                iapPivot.SetActive(false);
                coinsLabel.text = outfit.Price.CoinPrice.FormatNumber(true);
            
                if (outfit.Price.IsOnSale)
                {
                    salePivot.SetActive(true);
                    salePriceLabel.text = coinsLabel.text;
                    saleOldPriceLabel.text = outfit.Price.NormalCoinPrice.FormatNumber(true);
                    saleIconBucks.SetActive(false);
                    saleIconCoins.SetActive(true);
                }
            }
            else if (outfit.Price.BucksPrice > 0)
            {
                coinsPivot.SetActive(false);
                diamondsPivot.SetActive(true);
                iapPivot.SetActive(false);
                diamondsLabel.text = Language.FormatNumber(outfit.Price.BucksPrice);

                if (outfit.Price.IsOnSale)
                {
                    salePivot.SetActive(true);
                    salePriceLabel.text = diamondsLabel.text;
                    saleOldPriceLabel.text = Language.FormatNumber(outfit.Price.NormalBucksPrice);
                    saleIconBucks.SetActive(true);
                    saleIconCoins.SetActive(false);
                }
            }
            else if (!string.IsNullOrEmpty(outfit.PartialIAPIdentifier))
            {
                coinsPivot.SetActive(false);
                diamondsPivot.SetActive(false);

                InAppProductTactileInfo info = game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId(outfit.PartialIAPIdentifier);
                // The IAP price pivot shows only when the configuration has product info for the
                // identifier.
                iapPivot.SetActive(info != null);
                if (info != null)
                    iapLabel.text = info.FormattedPrice;
            }
            else
            {
                this.buyButton.SetActive(false);
            }

            equippedPivot.SetActive(false);
        }
        else
        {
            // For an equippable outfit, the equipped marker and the equip button never show
            // together, and the sale and buy widgets are hidden.
            bool equipped = character == null ? false : outfit.ID == character.CurrentOutfitID;
            equippedPivot.SetActive(equipped);
            equipButton.SetActive(equipped == false);
            salePivot.SetActive(false);

			buyButton.SetActive(false);
        }

        // The lock state follows IsUnlocked alone, separate from whether the outfit can be
        // equipped.
        lockedPivot.SetActive(!isUnlocked);
        unlockedPivot.SetActive(isUnlocked);
    }

	private void EquipButtonClicked(UIEvent e)
	{
        if (this.EquipClicked != null)
		{
            this.EquipClicked(this);
		}
	}

	/// <summary>
	/// Ignores clicks until the first UpdateUI sets game. A locked outfit, or a card with no
	/// character, shows a message box instead of raising BuyClicked.
	/// </summary>
	private void BuyButtonClicked(UIEvent e)
	{
        if (this.game == null)
            return;
        
        bool isUnlocked = this.currentCharacter == null ? false : this.currentOutfit.IsUnlocked(this.currentCharacter, this.game.Director.rankDatabase);
        if (!isUnlocked)
        {
            this.game.GameMenu.OverlayViews.PushView<MessageBoxView>().ShowMessage(Language.Get("BUY_OUTFIT_CHARACTER_LOCK"), Language.Get("OK_BTN"), null, false);
            return;
        }

        if (this.BuyClicked != null)
			this.BuyClicked(this.currentCharacter, this.currentOutfit);
	}
}
