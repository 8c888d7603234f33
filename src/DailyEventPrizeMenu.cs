/*
 * Shows the pivot configured for one prize type and hides every other pivot. It fills the shown
 * pivot's amount label with localized text and sets its icon to the given sprite name.
 */
using UnityEngine;

public class DailyEventPrizeMenu : MonoBehaviour {

	[System.Serializable]
	public class PrizePivot
	{
		public DailyEventPrize prizeType;
		public GameObject pivot;
		public UILabel amountLabel;
		public UISprite icon;
	}
	
	/// <summary>
	/// Each entry pairs a prize type with its pivot. If several entries share the matching type,
	/// all of them are shown and filled.
	/// </summary>
	public PrizePivot[] prizePivots;
	
	/// <summary>
	/// extraInfo is used only for token prizes, as the name after the amount. The icon is applied
	/// only when it is non-empty and the pivot has an icon. Coins always use the plural word. Item
	/// prizes read as name X amount, so an amount of 3 gives the shield name followed by X 3. Prize
	/// types without a case leave the label text unchanged.
	/// </summary>
	public void UpdateUI(DailyEventPrize prizeType, int amount, string icon, string extraInfo)
	{
		for(int q=0; q<prizePivots.Length; q++)
		{
			PrizePivot prizePivot = prizePivots[q];
			
			bool match = prizePivot.prizeType == prizeType;
			prizePivot.pivot.SetActive(match);
			
			if(match)
			{
				if(prizePivot.amountLabel != null)
				{
					switch(prizeType)
					{
						case DailyEventPrize.Token:
							prizePivot.amountLabel.text = string.Format(
                                    Language.Get(amount == 1 ? "TOKEN_PRIZE_TEXT_SINGULAR" : "TOKEN_PRIZE_TEXT_PLURAL"), 
                                    Language.FormatNumber(amount),
                                    extraInfo != null ? extraInfo : string.Empty
                                    );
							break;
						
						case DailyEventPrize.Bucks:
							prizePivot.amountLabel.text = string.Format("{0} {1}", Language.FormatNumber(amount), Language.Get((amount == 1) ? "BUCK" : "BUCK_PLURAL"));
							break;
					
						case DailyEventPrize.Coins:
							prizePivot.amountLabel.text = string.Format("{0} {1}", Language.FormatNumber(amount), Language.Get("COINS"));
							break;
							
						case DailyEventPrize.FinalBlast:
							prizePivot.amountLabel.text = string.Format("{0} X {1}", Language.Get("FINAL_BLAST"), Language.FormatNumber(amount));
							break;
						case DailyEventPrize.GearBox:
							prizePivot.amountLabel.text = string.Format("{0} X {1}", Language.Get("GEARBOX"), Language.FormatNumber(amount));
							break;
						case DailyEventPrize.Headstart:
							prizePivot.amountLabel.text = string.Format("{0} X {1}", Language.Get("HEAD_START"), Language.FormatNumber(amount));
							break;
						case DailyEventPrize.Shield:
							prizePivot.amountLabel.text = string.Format("{0} X {1}", Language.Get("SHIELD"), Language.FormatNumber(amount));
							break;
						case DailyEventPrize.SuperGearBox:
							prizePivot.amountLabel.text = string.Format("{0} X {1}", Language.Get("SUPERBOX"), Language.FormatNumber(amount));
							break;
					}
				}
				
				if(prizePivot.icon != null && !string.IsNullOrEmpty(icon))
				{
					prizePivot.icon.spriteName = icon;
					// Resizes the sprite to its native pixel size after its name changes.
					prizePivot.icon.MakePixelPerfect();
				}
			}	
		}
	}
	
}
