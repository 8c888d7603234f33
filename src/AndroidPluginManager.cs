using UnityEngine;

/// <summary>
/// Calls into the Android plugins. The plugin answers purchases, redeem codes and the exit dialog
/// by messages to SdkWork's object, as UnitySendMessage would. Here no payment can be made, so a
/// purchase is answered as failed; only a test may set AnswerPaid.
/// </summary>
public static class AndroidPluginManager
{
	private const string SDK_PLUGIN = "com.synoza.sdk.SdkPlugin";

	public static bool AnswerPaid;

	private static AndroidJavaObject sdkPlugin;

	public static AndroidJavaObject GetPlugin(string className)
	{
		return new AndroidJavaObject(className);
	}

	static AndroidJavaObject SdkPlugin
	{
		get
		{
			if (sdkPlugin == null)
			{
				sdkPlugin = GetPlugin(SDK_PLUGIN);
			}
			return sdkPlugin;
		}
	}

	public static void purchaseProduct(string identify)
	{
		SdkPlugin.Call("purchaseProduct", identify);
		SdkWorkManager.instance.SendMessage(AnswerPaid ? "purchaseProductSuccess" : "purchaseProductFail", identify);
	}

	/// <summary>
	/// The player closes the redeem view without a code.
	/// </summary>
	public static void showRedeemView()
	{
		SdkPlugin.Call("showRedeemView");
		SdkWorkManager.instance.SendMessage("redeemCallbackFail", string.Empty);
	}

	public static bool ConfirmExit;

	/// <summary>
	/// The player cancels the exit dialog; only a test may set ConfirmExit to have them confirm.
	/// </summary>
	public static void showExit()
	{
		SdkPlugin.Call("showExit");
		SdkWorkManager.instance.SendMessage(ConfirmExit ? "onExitCallbackConfirmed" : "onExitCallbackCanceled", string.Empty);
	}

	public static string getUserName()
	{
		string name = SdkPlugin.Call<string>("getUserName");
		return name != null ? name : string.Empty;
	}

	/// <summary>
	/// 1 turns sound and music on, 2 turns them off; 0 leaves the player's settings.
	/// </summary>
	public static int getSkynetSoundStatus()
	{
		return SdkPlugin.Call<int>("getSkynetSoundStatus");
	}
}
