// Stand-in for the maker's IAP product data: the configured (Tactile) info, the store's answer, and the product combining both.
public class InAppProductTactileInfo
{
	public class Sale
	{
		[JsonSerializable("percentageOff")]
		public int PercentageOff { get; set; }
	}

	[JsonSerializable("identifier")]
	public string Identifier { get; set; }

	[JsonSerializable("partialIdentifier")]
	public string PartialIdentifier { get; set; }

	[JsonSerializable("type")]
	public string Type { get; set; }

	[JsonSerializable("amount")]
	public int Amount { get; set; }

	[JsonSerializable("title")]
	public string Title { get; set; }

	[JsonSerializable("description")]
	public string Description { get; set; }

	[JsonSerializable("formattedPrice")]
	public string FormattedPrice { get; set; }

	[JsonSerializable("price")]
	public double Price { get; set; }

	[JsonSerializable("currencyCode")]
	public string CurrencyCode { get; set; }

	[JsonSerializable("onSale", JsonOption.Embedded)]
	public Sale OnSale { get; set; }

	public string FullIdentifier
	{
		get { return Identifier; }
	}
}

public class InAppProductStoreInfo
{
	public string identifier;
	public string title;
	public string description;
	public string price;
	public string formattedPrice;
	public string currencyCode;
	public string currencySymbol;
}

public class InAppProduct
{
	public InAppProduct(InAppProductTactileInfo tactileInfo)
	{
		TactileInfo = tactileInfo;
	}

	public InAppProductTactileInfo TactileInfo { get; set; }

	public InAppProductStoreInfo StoreInfo { get; set; }

	public string Identifier
	{
		get { return TactileInfo.Identifier; }
	}

	public string Type
	{
		get { return TactileInfo.Type; }
	}

	public int Amount
	{
		get { return TactileInfo.Amount; }
	}

	public string FormattedPrice
	{
		get { return StoreInfo != null && !string.IsNullOrEmpty(StoreInfo.formattedPrice) ? StoreInfo.formattedPrice : TactileInfo.FormattedPrice; }
	}
}
