/*
 * Displays one currency pack; upData keeps the pack for the click handler and shows its price with
 * a 元 suffix, its amount and its icon.
 */
using UnityEngine;

public class ResBuyItem : MonoBehaviour
{
    public UIButtonSimple button;
    public UILabel priceLabel;
    public UILabel amountLabel;
    public UISprite icon;
    public UIContainer container;
    public ResSellData resSellData;
    public void upData(ResSellData resData)
    {
        resSellData = resData;
        priceLabel.text = resData.price.ToString() + "元";
        amountLabel.text = resData.value.ToString();
        icon.spriteName = resData.icon;
    }
}
