// Stand-in for Prime31 Etcetera (Android): web view and e-mail composer, recorded and dismissed at once.
using System.Collections.Generic;

public class EtceteraAndroid
{
	public static readonly List<string> Calls = new List<string>();

	public static void showWebView(string url)
	{
		Calls.Add("showWebView " + url);
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Calls.Add("showEmailComposer " + toAddress + " " + subject);
	}
}
