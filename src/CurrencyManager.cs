/*
 * Holds coin and diamond balances as serializable properties. Each setter stores the new value and
 * raises its event with the manager, the old value and the new value.
 */
using System;

public class CurrencyManager {
    private int coins;
    private int diamonds;

	public event Action<CurrencyManager, int, int> CoinsChanged;
	public event Action<CurrencyManager, int, int> DiamondChanged;

    [JsonSerializable("coins")]
    public int Coins
    { 
        get
        {
            return this.coins;
        }
        set
        {
			// Assigning the current value returns early, so no event fires. For example, 50 to 50
			// is silent, while 50 to 80 sends (this, 50, 80).
			if (this.coins == value)
				return;

			int oldValue = this.coins;
			this.coins = value;

			if (CoinsChanged != null)
			{
				CoinsChanged(this, oldValue, this.coins);
			}
        } 
    }

    [JsonSerializable("diamonds")]
    public int Diamonds
    {
        get { return this.diamonds; }
        set
        {
			if (this.diamonds == value)
				return;

			int oldValue = this.diamonds;
			this.diamonds = value;

			if (DiamondChanged != null)
			{
				DiamondChanged(this, oldValue, this.diamonds);
			}
        }
    }
}
