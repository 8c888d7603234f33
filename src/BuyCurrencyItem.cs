/*
 * Shows the price, amount and sale sticker for one shop item. UpdateUI prefers the store product
 * from the purchase manager and otherwise uses the shop item's own price and amount. amountLabel
 * and the sticker parts are optional and skipped when unassigned. Initialize must set shopItem
 * before UpdateUI runs.
 */
using UnityEngine;

public class BuyCurrencyItem : MonoBehaviour
{
	public UIButtonSimple button;
	public UILabel priceLabel;
	public UILabel amountLabel;
	public UISprite icon;

	public ShopItem shopItem;

	//Stickers
	public UIContainer container;
	public GameObject salePivot;
	public UILabel saleOldAmount;
	public UILabel saleNewAmount;
	public UIWidget background;

	public void Initialize( ShopItem shopItem )
	{
		this.shopItem = shopItem;
	}

	public void UpdateUI( InAppPurchaseManager iapManager )
	{
		InAppProduct product = shopItem.GetInAppProduct( iapManager );
		if (product != null)
		{
			priceLabel.text = product.FormattedPrice;
			if (amountLabel != null)
			{
				amountLabel.text = string.Format( "{0}", Language.FormatNumber(product.Amount));
			}
		}
		else
		{
			priceLabel.text = shopItem.GetFormattedPrice(iapManager, null);
			if (amountLabel != null)
			{
				amountLabel.text = string.Format( "{0}", Language.FormatNumber(shopItem.Amount));
			}
		}

		UpdateStickerPivot( product );
	}

	private void UpdateStickerPivot( InAppProduct product )
	{
		if (salePivot == null)
		{
			return;
		}

		// Without a store product no sale can show; on sale the old amount comes from TactileInfo
		// and the new one from the product.
		bool isOnSale = product != null && product.TactileInfo != null && product.TactileInfo.OnSale != null;
		salePivot.SetActive( isOnSale );
		background.color = isOnSale ? ShopItem.SaleBackgroundColor : Color.white;

		if (isOnSale)
		{
			saleOldAmount.text = Language.FormatNumber( product.TactileInfo.Amount );
			saleNewAmount.text = Language.FormatNumber( product.Amount );
		}
	}

}
