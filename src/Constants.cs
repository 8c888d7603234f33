using UnityEngine;

public static class Constants {

    //DONT CHANGE THIS!!!! THIS MUST BE THE SAME EVERYWHERE OR THINGS WILL FAIL!!!!
    public static string SHARED_GAME_SECRET = "YOUR_SHARED_GAME_SECRET";

    // The ITunesId is just the number following /id when the game's iTunes link is open in a web browser
    //For sure if your game is released there were update Info.Plist
    public static string ITUNES_ID=string.Empty;

    /// <summary>
    /// This resolves to the third argument, not the localhost address.
    /// </summary>
    public static string CLOUD_URL = System.Environment.GetEnvironmentVariable("CLOUD_URL") ?? Select("http://localhost:4000", string.Empty, string.Empty);

    public static string FACEBOOK_APP_ID = Select(string.Empty, string.Empty, string.Empty);
    public static string FACEBOOK_APP_NAMESPACE = Select(string.Empty, string.Empty, string.Empty);
    public static string FACEBOOK_APP_DISPLAY_NAME = Select(string.Empty, string.Empty, string.Empty);
    public static string FACEBOOK_URL_SUFFIX = Select(string.Empty, string.Empty, string.Empty);
    public static string FACEBOOK_REDIRECT_URL=string.Empty;
    public static string FACEBOOK_INVITE_OBJECT_ID = Select(string.Empty, string.Empty, string.Empty);
    /// <summary>
    /// This is "prod" in every build because Select returns the app-store argument.
    /// </summary>
    public static string APS_ENVIRONMENT = Select("dev", "prod", "prod");

    /// <summary>
    /// Update Info.plist
    /// </summary>
    public static string GAME_URL_SCHEME = string.Empty;

    public static string REVIEW_FEEDBACK_EMAIL=string.Empty;
    /// <summary>
    /// The subject and body prefill the feedback email.
    /// </summary>
    public static string REVIEW_FEEDBACK_EMAIL_SUBJECT="Skyline Feedback";
    public static string REVIEW_FEEDBACK_EMAIL_BODY="Here is what I think will improve Skyline Skaters: ";

    public static string GAMETHRIVE_APP_ID = string.Empty;

	public static string GPGS_LEADERBOARD_SCORE_ID = Select(string.Empty, string.Empty, string.Empty);
	public static string GPGS_LEADERBOARD_DISTANCE_ID = Select(string.Empty, string.Empty, string.Empty);

	//This is for Google Cloud Messaging. GameThrive.net
    public static string GCM_SENDER_ID = string.Empty;

    // Amazon App Id when archiving builds for amazon
    public static string AMAZON_ID = string.Empty;

	public static string GOOGLE_GAMES_ID = Select(string.Empty, string.Empty, string.Empty);

    /// <summary>
    /// Only the third argument is returned, so every field set through Select gets its app-store
    /// value in every build; the local and ad hoc arguments are never read.
    /// </summary>
    private static string Select(string localBuildValue, string adhocBuildValue, string appStoreBuildValue) {
        return appStoreBuildValue;
    }

}
