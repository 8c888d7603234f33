/*
 * Coroutines that bring the user to a logged-in, registered state or obtain publish permission.
 * They show a progress view while working and a message box on failure. Each nested coroutine is
 * stepped by hand with MoveNext and its yielded values are forwarded, so the outer caller's
 * scheduler sees every wait.
 */
using System;
using Prime31;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class FacebookUtils
{	
	public static bool IsLoggedInAndUserRegistered(FacebookClient fbClient, CloudClient cloudClient)
	{
		return fbClient.IsSessionValid && cloudClient.HasValidUser;
	}
	
	public static IEnumerator EnsureLoggedInAndUserRegistered(Game game, FacebookClient fbClient, CloudClient cloudClient)
	{
		// Returns at once, with no UI, when both the Facebook session and the cloud user are
		// already valid.
		if (FacebookUtils.IsLoggedInAndUserRegistered(fbClient, cloudClient))
		{
			yield break;
		}
		
		ProgressView progressView = game.GameMenu.Notification.PushView<ProgressView>();
		progressView.ShowMessage(NGUILocalization.Get("PROGRESS_LOGGING_IN"));
		
		IEnumerator e;
		// An existing session is refreshed with Update before any login attempt.
		if (fbClient.IsSessionValid)
		{
			e = fbClient.Update();
			while (e.MoveNext())
			{
				yield return e.Current;
			}
		}
		
		object loginError = null;
		if (!fbClient.IsSessionValid)
		{
			// Login reports failure only through the callback; the error is kept in loginError and
			// handled after the progress view closes.
			e = fbClient.Login(new string[] {"public_profile", "email", "user_friends"}, err => { loginError = err; });
			while (e.MoveNext())
			{
				yield return e.Current;
			}

			if (fbClient.IsSessionValid)
			{
				e = fbClient.Update();
				while (e.MoveNext())
				{
					yield return e.Current;
				}
			}
		}
		
		progressView.Close();

		
		// Registration is logged only if both checks pass after the attempts above.
		if (fbClient.IsSessionValid && cloudClient.HasValidUser)
		{
			game.Director.Analytics.LogUserRegistered(true, fbClient.CachedMe);
		}
		
		// An error shows the error dialog. Otherwise, the first valid login pushes the login prize
		// view once; the persisted flag is set before the view is shown. The code then waits until
		// the overlay stack returns to the view that was active before.
		if (loginError != null)
		{
			e = DisplayLoginError(loginError, game);
			while (e.MoveNext())
			{
				yield return e.Current;
			}
		}
		else if (fbClient.IsSessionValid && !LoginPrizeView.PersistedLoginPriceReceived)
		{
			LoginPrizeView.PersistedLoginPriceReceived = true;
			View currentView = game.GameMenu.OverlayViews.ActiveView;
			LoginPrizeView prizeView = game.GameMenu.OverlayViews.PushView<LoginPrizeView>();
			prizeView.Show();
			while (currentView != game.GameMenu.OverlayViews.ActiveView)
			{
				yield return null;
			}
		}
	}
	
	public static IEnumerator EnsurePublishPermissions(Game game, FacebookClient fbClient)
	{
		if (fbClient.HasPublishPermissions)
		{
			yield break;
		}
		ProgressView progressView = game.GameMenu.Notification.PushView<ProgressView>();
		progressView.ShowMessage(NGUILocalization.Get("PROGRESS_REQUEST_PUBLISH"));
		
		object loginError = null;
		IEnumerator e = fbClient.ReauthorizeWithPublishPermissions(new string[] {"publish_actions"}, err => { loginError = err; });
		while (e.MoveNext())
		{
			yield return e.Current;
		}
		
		progressView.Close();
		
		if (loginError != null)
		{
			e = DisplayLoginError(loginError, game);
			while (e.MoveNext())
			{
				yield return e.Current;
			}
		}
	}

	private static bool LoginFailedReason(object loginError, string reasonValue) {
        P31Error error = loginError as P31Error;
        return error != null && error.userInfo != null && error.userInfo.ContainsKey("com.facebook.sdk:ErrorLoginFailedReason") &&
                (string)(error.userInfo["com.facebook.sdk:ErrorLoginFailedReason"]) == reasonValue;
    }
    
    /// <summary>
    /// True only for a P31Error whose message contains the given text; any other object, including
    /// null, gives false.
    /// </summary>
    public static bool LoginErrorMessage(object loginError, string message) {
        P31Error error = loginError as P31Error;
        return error != null && error.message != null && error.message.IndexOf(message) != -1;
    }
    
    public static IEnumerator DisplayLoginError(object loginError, Game game)
    {
    	// Denial and cancellation messages are matched by substring and produce no dialog. Any
    	// other error shows a message box and waits until it is dismissed.
    	if (LoginErrorMessage(loginError, "The user denied the app")
    		|| LoginErrorMessage(loginError, "User canceled log in")
    		|| LoginErrorMessage(loginError, "User canceled login"))
    	{
    		// User cancelled, nothing more to do
    	}
    	else
		{
			MessageBoxView messageBox = null;
			messageBox = game.GameMenu.OverlayViews.PushView<MessageBoxView>();
			messageBox.ShowMessage(Language.Get("PROBLEM_ACCESSING_FACEBOOK"), Language.Get("OK_BTN"), null, false);
			while (!messageBox.Finished)
			{
				yield return null;
			}
		}
    }
}
