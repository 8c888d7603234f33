/*
 * Decides when to ask the player for a review and runs the prompt flow. Each MarkRun call counts a
 * run in persisted prefs and, once the run count, the ask-again flag and the minimum interval all
 * allow it, starts a coroutine on FiberCtrl.Pool. That coroutine shows the rating view, then
 * either opens the store page or shows the feedback choice. Remote configuration sets the
 * thresholds and the feedback URL, the cloud client supplies the user ID for feedback emails, and
 * a new bundle version resets the run count and re-enables asking.
 */
using UnityEngine;
using System.Collections;
using System;

public class ReviewManager
{
    /// <summary>
    /// The returned coroutine shows the rating view and reports the player's choice through the
    /// callback; if it never calls back, AskSequenceCr treats the result as EXIT.
    /// </summary>
    public delegate IEnumerator RatingViewDelegate(Action<RatingViewResult> callback);
    /// <summary>
    /// Reports the feedback choice as an int: 0 sends feedback, 2 means never, and any other value
    /// (including no callback, left at -1) means later.
    /// </summary>
    public delegate IEnumerator ReviewManagerDelegate(Action<int> callback);

    private const string PREFS_PERSISTED_RUNS_COUNT = "ReviewManagerRunsCount";
    private const string PREFS_LAST_ASK_TIME = "ReviewManagerLastAskTime";
    private const string PREFS_SHOULD_ASK_AGAIN = "ReviewManagerShouldAskAgain";
    private const string PREFS_LAST_VERSION = "ReviewManagerLastVersion";

    private string appleID;

    private RatingViewDelegate askLikeAction;
    private ReviewManagerDelegate askFeedbackAction;

    private string emailAddress;
    private string emailSubject;
    private string emailBody;

    // Info for email
    private string userID;

    // From remote config
    private int askEveryNthRun;
    private int minIntervalSeconds;
    private string feedbackUrl;

    public ReviewManager(string appleID, RatingViewDelegate askLikeAction, ReviewManagerDelegate askFeedbackAction, string emailAddress, string emailSubject, string emailBody, ConfigurationManager configManager, CloudClient cloudClient)
    {
        this.appleID = appleID;
        this.askFeedbackAction = askFeedbackAction;
        this.askLikeAction = askLikeAction;
        this.emailAddress = emailAddress;
        this.emailSubject = emailSubject;
        this.emailBody = emailBody;

        // Subscribing and then calling the handler directly fills the fields straight away and
        // keeps them current later.
        configManager.ConfigurationUpdated += HandleConfigurationUpdated;
        HandleConfigurationUpdated(configManager.Config);

        cloudClient.UserChanged += HandleUserChanged;
        HandleUserChanged(cloudClient.CachedMe);

        // The bundle version must parse as an integer, or int.Parse throws here. On a fresh
        // install the stored version defaults to the current one, so no reset happens.
        if (PersistedLastVersion != int.Parse(SystemInfoHelper.BundleVersion))
        {
            PersistedRunsCount = 0;
            PersistedShouldAskAgain = true;
            PersistedLastVersion = int.Parse(SystemInfoHelper.BundleVersion);
        }
    }

    private void HandleUserChanged(TactileCloudUser me)
    {
        userID = me != null ? me.CloudId : string.Empty;
    }

    private void HandleConfigurationUpdated(Configuration config)
    {
        askEveryNthRun = config.AskForReviewEveryNthRun;
        minIntervalSeconds = config.AskForReviewMinInterval;
        feedbackUrl = config.AskForReviewFeedbackUrl;
    }

    public bool MarkRun()
    {
        return MarkRun(result => { } );
    }

    /// <summary>
    /// Returns true only when the prompt coroutine starts, and the callback then fires later from
    /// it. When asking is disabled, it returns false and never calls the callback.
    /// </summary>
    public bool MarkRun(Action<ReviewManagerResult> callback)
    {
        //If we haven't activated the procedure, or turned it off, don't do any checks.
        if (askEveryNthRun < 0) return false;

        // Example with askEveryNthRun = 3: runs 1 and 2 fail the check, and run 3 asks if the flag
        // is set and the interval has passed. With 0, every run qualifies.
        PersistedRunsCount++;

        //If the settings are met, ask the user to review
        if (PersistedShouldAskAgain && PersistedRunsCount >= askEveryNthRun && DateTime.UtcNow - PersistedLastAskTime > TimeSpan.FromSeconds(minIntervalSeconds))
        {
            //Reset the counter
            PersistedRunsCount = 0;
            PersistedLastAskTime = DateTime.UtcNow;

            FiberCtrl.Pool.Run(AskSequenceCr(callback), false);

            return true;
        }
        else
        {
            callback(ReviewManagerResult.NOT_ASKING);
        }

        return false;
    }

    private IEnumerator AskSequenceCr(Action<ReviewManagerResult> callback)
    {
        var likes = RatingViewResult.EXIT;
        yield return askLikeAction(res =>
        {
            likes = res;
        });
        switch (likes)
        {
            case RatingViewResult.FIVE_STARS:
            {
                ReviewNow();

                callback(ReviewManagerResult.FIVE_STAR);
                break;
            }
            case RatingViewResult.FOUR_OR_LESS:
            {
                yield return AskFeedback(callback);
                break;
            }
            case RatingViewResult.FOUR_OR_LESS_DONT_ASK:
            {
                yield return AskFeedback(callback);

                // Set after AskFeedback, so this clears the flag even when the player picked
                // "later".
                PersistedShouldAskAgain = false;
                break;
            }
            case RatingViewResult.EXIT:
            {
                callback(ReviewManagerResult.ASK_LATER);
                break;
            }
        }
    }

    private IEnumerator AskFeedback(Action<ReviewManagerResult> callback)
    {
        int feedback = -1;
        yield return askFeedbackAction(res =>
        {
            feedback = res;
        });
        switch (feedback)
        {
            case 0:
            {
                FeedbackNow();

                callback(ReviewManagerResult.SEND_FEEDBACK);
                break;
            }
            case 2:
            {
                NeverReview();

                callback(ReviewManagerResult.NEVER);
                break;
            }
            default:
            {
                MaybeLater();

                callback(ReviewManagerResult.ASK_LATER);
                break;
            }
        }
    }

    /// <summary>
    /// Opens the store page for this bundle ID and stops any future prompts.
    /// </summary>
    public void ReviewNow()
    {
        string url = string.Empty;
        string bundleID = SystemInfoHelper.BundleIdentifier;
        url = "amzn://apps/android?p=" + bundleID;
        if (!string.IsNullOrEmpty(url))
            Application.OpenURL(url);

        //Don't ask again
        PersistedShouldAskAgain = false;
    }

    public void MaybeLater()
    {
        //Start again to count the NthRuns
        PersistedRunsCount = 0;
    }

    public void NeverReview()
    {
        //Don't ask again
        PersistedShouldAskAgain = false;
    }

    public void FeedbackNow()
    {
        // Appends device, user and version details below the configured body; userID is empty when
        // there is no cloud user.
        string info = "\n\n\nGame info: \nDevice: " + SystemInfoHelper.DeviceID + "\nUser: " + userID + "\nVersion: " + SystemInfoHelper.BundleVersion;

        EtceteraAndroid.showEmailComposer(emailAddress, emailSubject, emailBody + info, false);

        //Don't ask again
        PersistedShouldAskAgain = false;
    }

    private static int PersistedRunsCount
    {
        get { return TactilePlayerPrefs.GetInt(PREFS_PERSISTED_RUNS_COUNT, 0); }
        set { TactilePlayerPrefs.SetInt(PREFS_PERSISTED_RUNS_COUNT, value); }
    }

    private static DateTime PersistedLastAskTime
    {
        // The time is stored as a DateTime.ToBinary value written as a string and decoded the same
        // way. The MinValue default keeps the interval check passing until the first ask.
        get { return DateTime.FromBinary(Convert.ToInt64(TactilePlayerPrefs.GetString(PREFS_LAST_ASK_TIME, DateTime.MinValue.ToBinary().ToString()))); }
        set { TactilePlayerPrefs.SetString(PREFS_LAST_ASK_TIME, value.ToBinary().ToString()); }
    }

    private static bool PersistedShouldAskAgain
    {
        get { return TactilePlayerPrefs.GetBool(PREFS_SHOULD_ASK_AGAIN, true); }
        set { TactilePlayerPrefs.SetBool(PREFS_SHOULD_ASK_AGAIN, value); }
    }

    private static int PersistedLastVersion
    {
        get { return TactilePlayerPrefs.GetInt(PREFS_LAST_VERSION, int.Parse(SystemInfoHelper.BundleVersion)); }
        set { TactilePlayerPrefs.SetInt(PREFS_LAST_VERSION, value); }
    }
}
