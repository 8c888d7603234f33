/*
 * Shows the buy state of one board, found by partial in-app id. UpdateItem hides both buttons when
 * no board matches, and shows the bought state when the user owns the board. Otherwise it binds
 * the matching shop item to uiItem, routes its button to Clicked with uiItem as payload, and shows
 * sale styling from the product config. Clicked runs Purchase as a fiber, which keeps isBuying set
 * while the shop item's purchase runs. Initialize must come first, as UpdateItem reads gameMenu.
 */
using UnityEngine;
using System.Collections;

public class BuyBoardItem : MonoBehaviour
{
	public GameObject bought;
	public GameObject notBought;
	public BuyCurrencyItem uiItem;
	public string partialIAPIdentifier;

	//Sale css
	public GameObject salePivot;
	public UILabel salePriceLabel;
	public UILabel salePercentageOffLabel;
	public UIWidget background;
	
	private GameMenu gameMenu;
	private bool isBuying = false;
	
	public void Initialize (GameMenu gameMenu)
	{
		this.gameMenu = gameMenu;
		UpdateItem ();
	}

	public void UpdateItem()
	{
		BoardDefinition boardDefinition = gameMenu.Game.Director.boardDatabase.FindBoardDefinitionWithPartialInAppId (partialIAPIdentifier);
		if (boardDefinition == null)
		{
			//Hide this board!
			bought.SetActive(false);
			notBought.SetActive(false);
		}
		else
		{
			bool didAlreadyBuyBoard = gameMenu.Game.Director.UserSettings.Boards.GetEntityFromDefinition (boardDefinition) != null;
			
			//Show the correct button
			bought.SetActive(didAlreadyBuyBoard);
			notBought.SetActive(!didAlreadyBuyBoard);
			
			if (!didAlreadyBuyBoard)
			{
				// May return null when no shop item matches; the item is then hidden.
				ShopItem shopItem = FindShopItemWithPartialIAPIdentifier(partialIAPIdentifier);
				if (shopItem == null)
				{
					notBought.SetActive(false);
					return;
				}
				uiItem.Initialize (shopItem);
				uiItem.button.receiver = gameObject;
				uiItem.button.methodName = "Clicked";
				uiItem.button.payload = uiItem;
				uiItem.UpdateUI( gameMenu.Game.Director.InAppPurchaseManager );
				
				InAppProductTactileInfo productInfo = gameMenu.Game.Director.ConfigurationManager.Config.FindInAppProductInfoFromPartialId( partialIAPIdentifier );
				// A sale needs both config info for this id and an OnSale entry; e.g. a
				// PercentageOff of 30 shows "-30%".
				bool isOnSale = productInfo != null && productInfo.OnSale != null;
				background.color = isOnSale ? ShopItem.SaleBackgroundColor : Color.white;
				salePivot.SetActive( isOnSale );
				if (isOnSale)
				{
					salePriceLabel.text = productInfo.FormattedPrice;
					salePercentageOffLabel.text = string.Format ("-{0}%", productInfo.OnSale.PercentageOff);
				}
			}
		}
	}

	private ShopItem FindShopItemWithPartialIAPIdentifier(string iap_id)
	{
		// Ids must match exactly, and the first matching item in config order is returned.
		foreach(ShopItem item in gameMenu.Game.Director.ConfigurationManager.Config.ShopItems)
		{
			if (item.PartialIAPIdentifier == iap_id)
			{
				return item;
			}
		}
		return null;
	}

	void Clicked (UIEvent e)
	{
		BuyCurrencyItem sender = (BuyCurrencyItem)e.payload;
		FiberCtrl.Pool.Run( Purchase (sender), false );
	}

	IEnumerator Purchase (BuyCurrencyItem item)
	{
		isBuying = true;
		yield return item.shopItem.Purchase (gameMenu.Game);
		isBuying = false;
	}
}
