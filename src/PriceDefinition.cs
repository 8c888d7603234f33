/*
 * Holds a normal and an optional sale price in coins and in bucks, plus a new flag and a token ID,
 * as read from JSON.
 */
using P31.RestKit;

public class PriceDefinition
{   
    [JsonSerializable("id")]
    public string ID { get; set; }
    [JsonSerializable("coinPrice")]
    public int NormalCoinPrice { get; set; }
    [JsonSerializable("bucksPrice")]
    public int NormalBucksPrice { get; set; }
    [JsonSerializable("onSaleCoinPrice")]
    public int OnSaleCoinPrice { get; set; }
    [JsonSerializable("onSaleBucksPrice")]
    public int OnSaleBucksPrice { get; set; }
    [JsonSerializable("isNew")]
    public bool IsNew { get; set; }
    [JsonSerializable("tokenID")]
    public string TokenID { get; set; }

    public bool IsOnSale
    {
        get
        {
            return OnSaleCoinPrice > 0 || OnSaleBucksPrice > 0;
        }
    }

    /// <summary>
    /// A positive sale price replaces the normal one: a sale price of 0 with a normal price of 500
    /// gives 500, and a sale price of 300 gives 300.
    /// </summary>
    public int CoinPrice
    {
        get
        {
            return OnSaleCoinPrice > 0 ? OnSaleCoinPrice : NormalCoinPrice;
        }
    }

    public int BucksPrice
    {
        get
        {
            return OnSaleBucksPrice > 0 ? OnSaleBucksPrice : NormalBucksPrice;
        }
    }


}
