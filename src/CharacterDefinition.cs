/*
 * Describes a playable character and its outfits: names, fallback prices, skin resource name,
 * special ability and token ID. Prices and token IDs prefer entries from the configuration and
 * fall back to the serialized fields. OnInitialize links each Outfit back to this definition,
 * which Outfit.Price needs. SkinModel and OutfitSkin are runtime objects filled in when skins
 * load, and ApplyOutfit forwards the chosen outfit to SkinModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable]
public class CharacterDefinition : EntityDefinition<CharacterDefinition>, ITokenizable
{
    [Serializable]
    public class Outfit
    {
        /// <summary>
        /// Not serialized; OnInitialize sets it, and Price dereferences it.
        /// </summary>
        [NonSerialized]
        public CharacterDefinition definition;
        public string ID;
        public string Name;
        public string Visual;
        public int OriginalCoinPrice;
        public int OriginalBucksPrice;
        public string PartialIAPIdentifier;
        public int MinimumRank;

        Texture2D previewTexture;

        /// <summary>
        /// A configured price for this outfit ID wins. Otherwise the original prices become the
        /// normal prices, with no sale.
        /// </summary>
        public PriceDefinition Price
        {
            get
            {
                var price = definition.ConfigurationManager.Config.OutfitPrices.GetPrice(ID);
                return (price != null) ? price : new PriceDefinition() { NormalCoinPrice = OriginalCoinPrice, NormalBucksPrice = OriginalBucksPrice };
            }
        }

        /// <summary>
        /// An outfit is free only when both effective prices are zero, with sale prices counted,
        /// and it has no IAP identifier. Each read of Price queries the configuration again.
        /// </summary>
        public bool IsFree
        {
            get
            {
                return Price.CoinPrice==0 && Price.BucksPrice==0 && string.IsNullOrEmpty(PartialIAPIdentifier);
            }
        }

        /// <summary>
        /// Unlocks one rank early: an outfit with MinimumRank 10 is unlocked at rank 9. GetRank may
        /// also set the character's cap on first use.
        /// </summary>
        public bool IsUnlocked(Character character, RankDatabase rankDatabase)
        {
            return character.GetRank(rankDatabase).rank >= (MinimumRank - 1);
        }

        public bool IsClaimed(Character character)
        {
            return character.ClaimedOutfits.Contains(ID);
        }

        /// <summary>
        /// Locked outfits are never equippable; unlocked ones must be free or bought.
        /// </summary>
        public bool CanBeEquipped(Character character, RankDatabase rankDatabase)
        {
            if (!IsUnlocked(character, rankDatabase))
                return false;

            if (IsFree)
                return true;

            return character.BoughtOutfits.Contains(ID);
        }

        /// <summary>
        /// Loads Outfits/&lt;Visual&gt;_thumb on first use and caches it. After
        /// UnloadPreviewTexture releases it, the next call loads it again.
        /// </summary>
        public Texture2D GetPreviewTexture()
        {
            if (previewTexture == null)
                previewTexture = Resources.Load<Texture2D>("Outfits/" + Visual + "_thumb");
            return previewTexture;
        }

        public void UnloadPreviewTexture()
        {
            if(previewTexture != null)
            {
                Resources.UnloadAsset(previewTexture);
                previewTexture = null;
            }
        }
    }

    public string Name;
    public string NameCN;
    public int OriginalCoinPrice;
    public int OriginalBucksPrice;
    public string PartialIAPIdentifier;
    public string SkinName;
    public SpecialAbility Ability;
    public string openGraphObjectIdDev;
    public string openGraphObjectIdProd;
    public string Motto;
    public string tokenID;

    public List<Outfit> Outfits;

    public GamePlayerSkin SkinModel
    {
        get;
        set;
    }

    public GameObject OutfitSkin
    {
        get;
        set;
    }

    /// <summary>
    /// The localization key is the upper-cased name plus _MOTTO, so the name hero reads HERO_MOTTO.
    /// </summary>
    public string MottoLocalized { get { return Language.Get(Name.ToUpper()+"_MOTTO"); } }

    public string GetOpenGraphObjectId()
    {
        return openGraphObjectIdProd;
    }

    /// <summary>
    /// A configured price entry for this name supplies the token ID. The setter writes only the
    /// serialized fallback, so it has no effect while such an entry exists.
    /// </summary>
    public string TokenID { get {
            if (ConfigurationManager != null && ConfigurationManager.Config.CharacterPrices != null)
            {
                var data = ConfigurationManager.Config.CharacterPrices.GetPrice(Name);
                if (data != null)
                    return data.TokenID;
            }
            return tokenID;
        }
        set
        {
            tokenID = value;
        }
    }

    protected override void OnInitialize()
    {
        for (int i = 0; i < Outfits.Count; i++)
        {
            Outfits[i].definition = this;
        }
    }

    public Outfit GetOutfitFromID(string id)
    {
        for (int i = 0; i < Outfits.Count; i++)
        {
            if (Outfits[i].ID == id)
                return Outfits[i];
        }
        return null;
    }

    public void ApplyDefaultOutfit()
    {
        ApplyOutfit(FindDefaultOutfit().ID);
    }

    public void ApplyOutfit(string id)
    {
        SkinModel.ApplyOutfit(GetOutfitFromID(id));
    }

    /// <summary>
    /// Returns the outfit with the lowest MinimumRank, the first one on ties, or null when Outfits
    /// is empty.
    /// </summary>
    public Outfit FindDefaultOutfit()
    {
        int min = int.MaxValue;
        Outfit defaultOutfit = null;
        for (int i = 0; i < Outfits.Count; i++)
        {
            if(Outfits[i].MinimumRank < min)
            {
                min = Outfits[i].MinimumRank;
                defaultOutfit = Outfits[i];
            }
        }
        return defaultOutfit;
    }

    /// <summary>
    /// Only Theo-type skins can expire, and only when the configuration sets a positive expiry day.
    /// SkinModel must already be loaded.
    /// </summary>
    public bool CanExpire(Configuration configuration)
    {
        if (SkinModel.characterType != CharacterType.Theo)
            return false;


        return configuration.TheoExpireDay > 0;
    }

    public bool HasExpired(Configuration configuration)
    {
        if (!CanExpire(configuration))
            return false;

        var currentDayID = DateHelper.GetDayID();
        return currentDayID >= configuration.TheoExpireDay;
    }

    /// <summary>
    /// Does not check CanExpire; the span is negative once the expiry day has passed.
    /// </summary>
    public System.TimeSpan GetTimeToExpire(Configuration configuration)
    {
        var expirationDate = DateHelper.GetLocalTimeFromDayID(configuration.TheoExpireDay);
        return (expirationDate - DateTime.Now);
    }

    /// <summary>
    /// Same lookup as the outfit price, but keyed by Name and tolerating a missing configuration
    /// manager.
    /// </summary>
    public PriceDefinition Price
    {
        get
        {
            var normalPrice = (ConfigurationManager != null && ConfigurationManager.Config.CharacterPrices != null) ? ConfigurationManager.Config.CharacterPrices.GetPrice(Name) : null;
            return (normalPrice != null) ? normalPrice : new PriceDefinition() { NormalCoinPrice = OriginalCoinPrice, NormalBucksPrice = OriginalBucksPrice };
        }
    }
}
