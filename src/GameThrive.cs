/*
 * Holds an app id for a remote service and builds JSON request bodies and headers for it. One body
 * is a device registration made from the device token, language, UTC offset and system info, and
 * the other is a purchase amount. OnSession runs once in the constructor and again each time
 * ActivityManager raises its resume event. The id the service assigns is kept in secured player
 * prefs.
 */
using System;
using System.Collections;
using UnityEngine;

public class GameThrive {
	String appId;
	
	public GameThrive(string appId) {
		this.appId = appId;
		
		OnSession();
		
		// Nothing in this class removes this handler, so every resume after construction calls
		// OnSession.
		ActivityManager.onResumeEvent += ApplicationWillEnterForeground;
	}
	
	/// <summary>
	/// Reads return an empty string until something sets the value. The setter is private, so only
	/// this class can store it.
	/// </summary>
	public static string GameThriveId {
		private set {
			TactilePlayerPrefs.SetSecuredString("GameThriveId", value);
		}
		
		get {
			return TactilePlayerPrefs.GetSecuredString("GameThriveId", string.Empty);
		}
	}

	int GetDeviceType() {
		return 2;
	}
	
	string GetLanguage() {
		// Maps Unity's SystemLanguage to a language code, for example Chinese to zh-Hans and
		// SerboCroatian to hr. Any value not listed, such as SystemLanguage.Unknown, falls through
		// to English.
		var language = Application.systemLanguage;
		if (language == SystemLanguage.Afrikaans)
			return "af";
		if (language == SystemLanguage.Arabic)
			return "ar";
		if (language == SystemLanguage.Basque)
			return "eu";
		if (language == SystemLanguage.Belarusian)
			return "be";
		if (language == SystemLanguage.Bulgarian)
			return "bg";
		if (language == SystemLanguage.Catalan)
			return "ca";
		if (language == SystemLanguage.Chinese)
			return "zh-Hans";
		if (language == SystemLanguage.Czech)
			return "cs";
		if (language == SystemLanguage.Danish)
			return "da";
		if (language == SystemLanguage.Dutch)
			return "nl";
		if (language == SystemLanguage.English)
			return "en";
		if (language == SystemLanguage.Estonian)
			return "et";
		if (language == SystemLanguage.Faroese)
			return "fo";
		if (language == SystemLanguage.Finnish)
			return "fi";
		if (language == SystemLanguage.French)
			return "fr";
		if (language == SystemLanguage.German)
			return "de";
		if (language == SystemLanguage.Greek)
			return "el";
		if (language == SystemLanguage.Hebrew)
			return "he";
		if (language == SystemLanguage.Hungarian)
			return "hu";
		if (language == SystemLanguage.Icelandic)
			return "is";
		if (language == SystemLanguage.Indonesian)
			return "id";
		if (language == SystemLanguage.Italian)
			return "it";
		if (language == SystemLanguage.Japanese)
			return "ja";
		if (language == SystemLanguage.Korean)
			return "ko";
		if (language == SystemLanguage.Latvian)
			return "lv";
		if (language == SystemLanguage.Lithuanian)
			return "lt";
		if (language == SystemLanguage.Norwegian)
			return "nb";
		if (language == SystemLanguage.Polish)
			return "pl";
		if (language == SystemLanguage.Portuguese)
			return "pt";
		if (language == SystemLanguage.Romanian)
			return "ro";
		if (language == SystemLanguage.Russian)
			return "ru";
		if (language == SystemLanguage.SerboCroatian)
			return "hr";
		if (language == SystemLanguage.Slovak)
			return "sk";
		if (language == SystemLanguage.Slovenian)
			return "sl";
		if (language == SystemLanguage.Spanish)
			return "es";
		if (language == SystemLanguage.Swedish)
			return "sv";
		if (language == SystemLanguage.Thai)
			return "th";
		if (language == SystemLanguage.Turkish)
			return "tr";
		if (language == SystemLanguage.Ukrainian)
			return "uk";
		if (language == SystemLanguage.Vietnamese)
			return "vi";

		return "en";
	}
	
	public void RemoteRegistrationUpdated(string deviceToken) {
		// timezone is the current UTC offset in whole seconds, computed as ticks divided by ticks
		// per second, so UTC+2 gives 7200 and UTC-5 gives -18000.
		var dict = new Hashtable() {
		    {"app_id", appId},
		    {"device_type", GetDeviceType()},
		    {"identifier", deviceToken},
		    {"language", GetLanguage()},
		    {"timezone", (int)(TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Ticks / TimeSpan.TicksPerSecond)},
		    {"game_version", SystemInfoHelper.BundleVersion},
		    {"device_model", SystemInfo.deviceModel},
		    {"device_os", SystemInfo.operatingSystem},
		    {"ad_id", SystemInfoHelper.AID}
		};
		var headers = new Hashtable(){
		    {"Content-Type", "application/json"}
		};
	}

	public void OnPurchase(double amount) {
		// With no stored id, whether empty or null, it returns before building the body.
		if(string.IsNullOrEmpty(GameThriveId))
			return;
	
		var dict = new Hashtable() {
		    {"amount", amount}
		};
		var headers = new Hashtable(){
		    {"Content-Type", "application/json"}
		};
	}
	
	/// <summary>
	/// The constructor binds this to ActivityManager.onResumeEvent, which gives the event a
	/// parameterless handler that forwards to OnSession.
	/// </summary>
	void ApplicationWillEnterForeground()
	{
	    OnSession();
	}
	
	private void OnSession() {
	}
}
