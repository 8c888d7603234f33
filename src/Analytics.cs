/*
 * Keeps analytics state for a Game: the constructor subscribes a static handler to
 * ActivityManager.onResumeEvent, one-time events are guarded by boolean player-prefs flags, and
 * private helpers report session time, install age and total runs. LogUserRegistered checks its
 * flag and sets it on the first call, so later calls return at once. The first-install time is
 * stored as a secured string in "yyyy-MM-dd HH:mm:ss" form and parsed back with the same format.
 * The tab, view and button loggers first return when the game's Director or its UserSettings is
 * null.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;

public class Analytics {
    private Game game;
    private float sessionStarted;

	public Analytics(Game game) {
		this.game = game;

		// The handler is static, so each Analytics instance constructed adds another subscription
		// of the same method to the event.
		ActivityManager.onResumeEvent += ApplicationWillEnterForeground;
    }

	private static void ApplicationWillEnterForeground() {
	}

    public void LogUserRegistered(bool detectedAtLogin, FacebookUser fbUser) {
        // Check-then-set: once the flag is stored, every later call with it set returns here.
        if (GetOneTimeEventSent("UserRegistered")) return;
        SetOneTimeEventSent("UserRegistered");
    }

    public void LogUserCheated() {
    }

    public void LogTabShown(string tabName) {
        if (game.Director == null || game.Director.UserSettings == null) return;
    }
    public void LogViewShown(string viewName) {
        if (game.Director == null || game.Director.UserSettings == null) return;
    }
    public void LogButtonTapped(string buttonName) {
        if (game.Director == null || game.Director.UserSettings == null) return;
    }

    public void LogGearBoxPurchased() {
    }

    public void LogSuperBoxPurchased() {
    }
    public void LogContinueUsed(ContinueView.ContinueType continueType) {
    }
    public void LogPowerupUpgrade(string powerup, int level) {
    }
    public void LogCharacterPurchased(string characterName) {
    }
    public void LogCharacterRankUp(string characterName, int rank) {
    }
    public void LogCharacterSkinPurchased(string characterName, int rank, string skinName) {
    }

    public void LogBoardPurchased(string boardName, string type, string boardClass) {
    }

    public void LogBoardUpgrade(string boardName, string type, string boardClass, int level) {
    }

    public void LogEOR(string moduleID, Vector2 deathPosition, float skateDistance, float score, float timePlayed, int coinsCollected, GameSession.GameDeathType deathType) {

    }
    public void LogImageInterImpression(string adLocation, string adProvider) {
    }
    public void LogVideoInterImpression(string adLocation, string adProvider) {
    }
    public void LogVideoRewardImpression(string adLocation, string adProvider) {
    }

    public void LogCoinsPurchased(int coinsPurchased) {
    }

    public void LogBucksPurchased(int bucksPurchased) {
    }

    public void LogCoinsConvertedFromBucks(int coinsConverted, int bucksUsed) {
    }

    public void LogUnvalidatedPurchase(string productID, int amount, string transactionID, string base64Receipt) {
    }

    public void LogValidatedPurchase(InAppProduct p, int amount, string transactionID) {
    }

    public void LogPurchaseBegin(string productID) {
    }

    public void LogPurchaseFailed(string productID, string error) {
    }

    public void LogPurchaseCompleted(string productID) {
    }

    public void LogInvalidPurchase(string productID) {
    }

    public void LogInvalidPurchaseRestore(string productID) {
    }

    public void LogRestoredPurchase(string productID) {
    }

    private float SessionTime {
        // Seconds since sessionStarted on Unity's real-time clock, which is not scaled by
        // Time.timeScale.
        get { return Time.realtimeSinceStartup - sessionStarted; }
    }

    private TimeSpan Age {
        // With no stored install time the property yields DateTime.MinValue, so Age spans from
        // that value to now.
        get { return DateTime.UtcNow - PersistedFirstInstallTime; }
    }

    /// <summary>
    /// The flag key is the event name with a prefix, e.g. "UserRegistered" is stored as
    /// "OneTimeEventSent_UserRegistered"; an unset key reads as false.
    /// </summary>
    private bool GetOneTimeEventSent(string eventName) {
        return TactilePlayerPrefs.GetBool("OneTimeEventSent_" + eventName, false);
    }

    private void SetOneTimeEventSent(string eventName) {
        TactilePlayerPrefs.SetBool("OneTimeEventSent_" + eventName, true);
    }

    private DateTime PersistedFirstInstallTime {
        get {
            string installTime = TactilePlayerPrefs.GetSecuredString("AnalyticsFirstInstallTime", string.Empty);
            // This assumes that installTime will never be empty string ("") because 
            // GetString returns "" only when there's no such key set before.
            if (installTime.Length > 0) {
                // A null provider means the current culture; a stored string in any other shape
                // than the setter's format throws FormatException.
                return DateTime.ParseExact(installTime, "yyyy-MM-dd HH:mm:ss", null);
            }
            return DateTime.MinValue;
        }
        // Only whole seconds are written, so fractional seconds and the DateTimeKind are lost; the
        // value parses back as Unspecified.
        set { TactilePlayerPrefs.SetSecuredString("AnalyticsFirstInstallTime", value.ToString("yyyy-MM-dd HH:mm:ss")); }
    }

    private float TotalRuns {
        // Unlike the guarded Log methods, this reads through Director and UserSettings directly,
        // so both must be set.
        get { return game.Director.UserSettings.Stats.TotalRuns; }
    }
}
