/*
 * Connects game code to AndroidPluginManager: purchase, redeem and exit requests call into it, and
 * outcomes are handled by the success, fail, confirmed and canceled methods below. Purchases keep
 * a PayInfo per identifier in a static table until a result for that identifier arrives. Redeem
 * and exit hold one callback each, which every new request replaces.
 */
using UnityEngine;
using System.Collections;
public class SdkWork : MonoBehaviour {
	private redeemCallbackFunc redeemCallback;
	private exitCallbackFunc exitCallback;

	public delegate void payCallBack(string key, PayStatus status,object data=null);


	/// <summary>
	/// Static, so pending purchases are shared by every SdkWork instance, keyed by product
	/// identifier.
	/// </summary>
	private static Hashtable funs = new Hashtable();

	public class PayInfo
	{
		public string identify;
		public payCallBack fun;
		public object data;
	}



	public delegate void exitCallbackFunc(bool confirmed);

	public delegate void redeemCallbackFunc(string identify, Status status);


	void Start () {
	
	}

	void Update () {
	
	}

	public void redeem(redeemCallbackFunc fun)
	{
		redeemCallback = fun;
		AndroidPluginManager.showRedeemView();
	}

	public void purchase(string identify,payCallBack fun,object data=null)
	{
		// A second purchase for the same identifier replaces the pending entry, so the earlier
		// callback is never invoked.
		if (funs.ContainsKey(identify))
		{
			funs.Remove(identify);
		}
		PayInfo payInfo = new PayInfo();
		payInfo.fun = fun;
		payInfo.identify = identify;
		payInfo.data = data;
		funs.Add(payInfo.identify, payInfo);
		AndroidPluginManager.purchaseProduct(identify);
	}

	public void purchaseCallback(PayStatus result, string identify)
	{
		// Unknown identifiers are ignored. The entry is removed after its callback runs, so a
		// repeated result for the same identifier is dropped.
		if (funs.ContainsKey (identify)) {
			PayInfo payInfo = funs [identify] as PayInfo;
			payInfo.fun(identify, result, payInfo.data);
			funs.Remove (identify);
		}
	}

	/// <summary>
	/// Android支付成功回调
	/// </summary>
	public void purchaseProductSuccess(string identify)
	{
		purchaseCallback (PayStatus.Success, identify);
	}

	/// <summary>
	/// Android支付失败回调
	/// </summary>
	public void purchaseProductFail(string identify)
	{
		purchaseCallback (PayStatus.Fail, identify);
	}

	public void redeemCallbackSuccess(string identify)
	{
		// Before any redeem request the result is discarded. The callback stays set, so later
		// results reach it too.
		if (redeemCallback != null) {
			redeemCallback (identify, Status.Success);
		}
	}

	public void redeemCallbackFail(string identify)
	{
		if (redeemCallback != null) {
			redeemCallback (identify, Status.Fail);
		}
	}

	public void onExit(exitCallbackFunc fun)
	{
		exitCallback = fun;
		AndroidPluginManager.showExit();
	}

	public void onExitCallbackConfirmed(string str)
	{
		if (exitCallback != null) {
			exitCallback (true);
		}
	}

	public void onExitCallbackCanceled(string str)
	{
		if (exitCallback != null) {
			exitCallback (false);
		}
	}

	public string getSdkUserName()
	{
		return AndroidPluginManager.getUserName();
	}

	public string getServerUrl()
	{
		return System.Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://game-test.example:8000/test/SkylineSkaters/";
	}


	IEnumerator waitPay(string uuid)
	{
		yield return new WaitForSeconds(0.5f);
		
		purchaseCallback(PayStatus.Success, uuid);
	}
}
