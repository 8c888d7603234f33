/// <summary>
/// Sign states start at 1: retroactive is 1, sign 2, noSign 3, signed 4.
/// </summary>
public enum SignState {
	retroactive = 1,
	sign,
	noSign,
	signed,
}
