/// <summary>
/// Describes one currency pack: type, amount, price, icon sprite and store identifier.
/// getInAppProduct builds a new InAppProduct on each call from these fields, with the price
/// formatted with a 元 suffix, the type name as product type and an empty title and description.
/// PurchaseSucceded adds the amount to coins or diamonds; any other type changes nothing.
/// </summary>
public class ResSellData
{
    public ShopItemType type;
    public int value;
    public int price;
    public string icon;
    public string identifier;

    public InAppProduct getInAppProduct()
    {
        InAppProduct product = new InAppProduct(new
                                    InAppProductTactileInfo()
                                    {
                                        Amount = value,
                                        FormattedPrice = price.ToString()+"元",
                                        Type = type.ToString(),
                                        Identifier = identifier,
                                        Title = string.Empty,
                                        Description = string.Empty
                                    });
        return product;
    }

    public void PurchaseSucceded(GameDirector director)
    {
        if (type == ShopItemType.BuyCoins)
        {
            director.UserSettings.Currency.Coins += value;
        }
        else if (type == ShopItemType.BuyDiamonds)
        {
            director.UserSettings.Currency.Diamonds += value;
        }
    }
}
