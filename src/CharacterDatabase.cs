/*
 * Owns the character definitions together with their runtime skins and the powerup value tables.
 * LoadSkins creates an inactive skin per definition and must run before any outfit is applied,
 * because applying an outfit goes through the definition's SkinModel. Powerup values come from the
 * configuration when it has them, else from the serialized lists, plus a bonus when the matching
 * special ability is active. The buy methods build a ShopItem from a price and run its Purchase
 * through FiberCtrl.Pool. On success they update the saved user settings, and then they call back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterDatabase : EntityDatabase<CharacterDefinition>
{
    /// <summary>
    /// One serialized entry per powerup, indexed by the PowerupType's integer value in
    /// GetPowerupValueInternal.
    /// </summary>
    [Serializable]
    public class PowerupValue
    {
        public string openGraphObjectIdDev;
        public string openGraphObjectIdProd;

        public List<float> valuePerLevel = new List<float>();

        /// <summary>
        /// Levels past the end reuse the last entry: with four values, level 9 reads index 3. The
        /// list needs at least one value.
        /// </summary>
        public float GetValue(int level)
        {
            return valuePerLevel[Mathf.Min(level, valuePerLevel.Count - 1)];
        }

        /// <summary>
        /// Returns the prod ID; the dev ID is not read here.
        /// </summary>
        public string GetOpenGraphObjectId()
        {
            return openGraphObjectIdProd;
        }
    }

    /// <summary>
    /// Set by OnInitialize. While it is null, only the serialized powerupValues are used and no
    /// ability bonus applies.
    /// </summary>
    ConfigurationManager configurationManager;

    public Dictionary<CharacterDefinition, GamePlayerSkin> Skins
    {
        get;
        set;

    }
    public List<PowerupValue> powerupValues;

    /// <summary>
    /// Replaces Skins wholesale, and Dictionary.Add throws if the same definition appears twice.
    /// Each skin is also stored on its definition so that outfits can be applied.
    /// </summary>
    public void LoadSkins()
    {
        Skins = new Dictionary<CharacterDefinition, GamePlayerSkin>();
        foreach (var character in entities)
        {
            // Times each skin load under the character's name; the timing ends when the using
            // block disposes the timer.
            using (new BasicProfilerTimer("Load skin : " + character.Name))
            {
                GamePlayerSkin skin = CreateSkin(character);
                character.SkinModel = skin;
                character.OutfitSkin = LoadOutfitSkin(character);
                Skins.Add(character, skin);
            }
        }
    }

    public GamePlayerSkin CreateSkin(CharacterDefinition character)
    {
        // Low-performance devices load the variant under NoMorph/ with a NoMorph suffix; other
        // devices load the resource named by SkinName.
        var skinModel = Resources.Load<GameObject>(SystemInfoHelper.IsLowPerformanceDevice() ? "NoMorph/" + character.SkinName + "NoMorph" : character.SkinName);

        GameObject newSkin = (GameObject)GameObject.Instantiate(skinModel);
        skinModel = null;
        // The skin stays inactive, unparented and at the origin until something shows it.
        newSkin.SetActive(false);
        newSkin.transform.parent = null;
        newSkin.transform.localPosition = Vector3.zero;
        newSkin.transform.localRotation = Quaternion.identity;
        newSkin.transform.localScale = Vector3.one;
        return newSkin.GetComponent<GamePlayerSkin>();
    }

    public GameObject LoadOutfitSkin(CharacterDefinition character)
    {
        return Resources.Load<GameObject>("OutfitSkins/" + character.SkinName + "Outfit");
    }

    /* as we're doing a system to show all characters regardless of ownership with having 1 default outfit
     * this method apply a characters default outfit to set the material 
     * which fixes the issue where you don't have the character in the right outfit*/
    public void ApplyDefaultOutfitsForNonPurchasedCharacters(CharacterManager characterManager)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            if (characterManager.GetEntityFromDefinition(entities[i]) == null)
                entities[i].ApplyDefaultOutfit();
        }
    }

    protected override void OnInitialize(ConfigurationManager configurationManager)
    {
        this.configurationManager = configurationManager;
    }

    /// <summary>
    /// Adds the configured additional value only when the special ability paired with this powerup
    /// is active, such as Magnet with BoostMagnet. Other powerup types return the base value
    /// unchanged.
    /// </summary>
    public float GetPowerupValue(PowerupType powerup, Game game)
    {
        float basePowerupValue = GetPowerupValueInternal(powerup, game);
        // Zero when there is no configuration, so an active ability then adds nothing.
        float andditionalAbilityValue = (configurationManager != null && configurationManager.Config.PowerupDurations != null) ? configurationManager.Config.PowerupDurations.GetAdditionalPowerupValue(powerup) : 0.0f;


        switch (powerup)
        {
            case PowerupType.Magnet:
                if (game.IsSpecialAbilityActive(SpecialAbility.BoostMagnet))
                {
                    basePowerupValue += andditionalAbilityValue;
                }
                break;
            case PowerupType.Cloud:
                if (game.IsSpecialAbilityActive(SpecialAbility.BoostCloud))
                {
                    basePowerupValue += andditionalAbilityValue;
                }
                break;
            case PowerupType.Score2x:
                if (game.IsSpecialAbilityActive(SpecialAbility.BoostScore2x))
                {
                    basePowerupValue += andditionalAbilityValue;
                }
                break;
            case PowerupType.Rocket:
                if (game.IsSpecialAbilityActive(SpecialAbility.BoostRocket))
                {
                    basePowerupValue += andditionalAbilityValue;
                }
                break;
            case PowerupType.Shield:
                if (game.IsSpecialAbilityActive(SpecialAbility.BoostShield))
                {
                    basePowerupValue += andditionalAbilityValue;
                }
                break;
            default:
                break;
        }
        return basePowerupValue;
    }

    /// <summary>
    /// Levels 0 and 1 both map to index 0, and level 4 maps to index 3, which is 6.6 in the default
    /// Magnet table. A configured table wins when it has that index; otherwise the serialized list
    /// is read, so powerupValues must follow PowerupType's order.
    /// </summary>
    float GetPowerupValueInternal(PowerupType powerup, Game game)
    {
        var level = game.Director.UserSettings.Powerups.GetPowerupLevel(powerup);
        var index = Mathf.Max(level - 1, 0);

        if (configurationManager != null && configurationManager.Config.PowerupDurations != null)
        {
            float value;
            if (configurationManager.Config.PowerupDurations.GetPowerupValue(powerup, index, out value))
                return value;
        }
        return powerupValues[(int)powerup].GetValue(index);
    }

    /// <summary>
    /// Searches coins, then bucks, then general shop items, and returns the first entry with this
    /// partial IAP identifier, or null.
    /// </summary>
    ShopItem GetShopItemForProduct(string productIdentifier, Game game)
    {
        foreach (var item in game.Director.ConfigurationManager.Config.ShopCoins)
        {
            if (item.PartialIAPIdentifier == productIdentifier)
            {
                return item;
            }
        }
        foreach (var item in game.Director.ConfigurationManager.Config.ShopBucks)
        {
            if (item.PartialIAPIdentifier == productIdentifier)
            {
                return item;
            }
        }
        foreach (var item in game.Director.ConfigurationManager.Config.ShopItems)
        {
            if (item.PartialIAPIdentifier == productIdentifier)
            {
                return item;
            }
        }
        return null;
    }

    /// <summary>
    /// A coin price wins over a bucks price, which wins over an IAP identifier; the bucks price
    /// goes into DiamondPrice. For premium_pack, the matching configured shop item replaces the one
    /// built here.
    /// </summary>
    public void BuyCharacter(Game game, CharacterDefinition character, System.Action<bool> callback)
    {
        ShopItem item = new ShopItem();

        var normalPrice = character.Price;
        if (normalPrice.CoinPrice > 0)
        {
            item.CoinPrice = normalPrice.CoinPrice;
        }
        else if (normalPrice.BucksPrice > 0)
        {
            item.DiamondPrice = normalPrice.BucksPrice;
        }
        else if (!string.IsNullOrEmpty(character.PartialIAPIdentifier))
        {
            item.IAPIdentifier = character.PartialIAPIdentifier;
        }

        item.Type = ShopItemType.LimitedRole;

        if ("premium_pack" == character.PartialIAPIdentifier)
        {
            item = GetShopItemForProduct(character.PartialIAPIdentifier, game);
        }

        FiberCtrl.Pool.Run(item.Purchase(game, (bool succeed) =>
        {
            if (succeed)
            {
                // Only purchases with no partial identifier, or limited_role products, create the
                // Character here, make it current, save and show the Kiip view. LevelUpCharacter
                // fires on any success, and the callback gets the result either way.
                if (string.IsNullOrEmpty(item.PartialIAPIdentifier) || item.PartialIAPIdentifier.Contains("limited_role"))
                {
                    game.Director.UserSettings.Characters.Current = game.Director.UserSettings.Characters.Create(character);
                    game.SaveUserSettings();
                    FiberCtrl.Pool.Run(AdProviderKiip.ShowCharacterBoughtView(game, game.Director.UserSettings.Characters.Current), false);
                }

                game.Director.GameEventManager.FireEvent(GameEventType.LevelUpCharacter);
            }

            if (callback != null)
                callback(succeed);
        }), false);
    }

    /// <summary>
    /// Returns the first definition with exactly this name, or null.
    /// </summary>
    public CharacterDefinition GetDefinitionFromName(string name)
    {
        for (int i = 0; i < entities.Count; i++)
        {
            if (entities[i].Name == name)
            {
                return entities[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the same price order as BuyCharacter. On success the outfit ID is added to
    /// BoughtOutfits once, the outfit is equipped and settings are saved; the callback gets the
    /// result either way.
    /// </summary>
    public void BuyOutfit(Game game, Character character, CharacterDefinition.Outfit outfit, System.Action<bool> callback)
    {
        ShopItem item = new ShopItem();

        if (outfit.Price.CoinPrice > 0)
        {
            item.CoinPrice = outfit.Price.CoinPrice;
        }
        else if (outfit.Price.BucksPrice > 0)
        {
            item.DiamondPrice = outfit.Price.BucksPrice;
        }
        else if (!string.IsNullOrEmpty(outfit.PartialIAPIdentifier))
        {
            item.IAPIdentifier = outfit.PartialIAPIdentifier;
        }
        item.Type = ShopItemType.LabelSplitter;

        FiberCtrl.Pool.Run(item.Purchase(game, (bool succeed) =>
        {
            if (succeed)
            {
                if (!character.BoughtOutfits.Contains(outfit.ID))
                    character.BoughtOutfits.Add(outfit.ID);
                character.CurrentOutfitID = outfit.ID;
                game.SaveUserSettings();
            }

            if (callback != null)
                callback(succeed);
        }), false);
    }
}
