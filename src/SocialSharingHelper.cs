/*
 * Runs coroutine-based social sharing flows. ShowMessageBox asks for confirmation, makes sure the
 * Facebook client has a valid session and publish permissions, and shows an error box when it does
 * not. When all checks pass, it runs the caller's share coroutine under a progress view.
 * PostReplayToFacebook builds the replay message, feeds it through that flow, and then records a
 * successful share with the cloud client. The Twitter and Google+ entry points end at once without
 * invoking their callbacks.
 */
using System;
using System.Collections;
using UnityEngine;

public static class SocialSharingHelper
{
    public enum ServiceType
    {
        Facebook,
        Twitter,
        GooglePlus
    }

    /// <summary>
    /// Polls the confirmation view once per frame. Exit code 0 counts as consent; any other code
    /// skips straight to didShareCallback(false).
    /// </summary>
    private static IEnumerator ShowMessageBox(Game game, string message, Func<Action<object>, IEnumerator> doShareCallback, Action<bool> didShareCallback)
    {
        var messageBoxView = game.GameMenu.Notification.PushView<PostToFacebookView>();
        messageBoxView.ShowMessage(message, "Post");
        while (!messageBoxView.Finished)
        {
            yield return null;
        }

        // see if we wanted to share at all
        var isShareConfirmed = messageBoxView.ExitCode == 0;

        // now show progress while we are checking if we are logged in/have permissions
        game.GameMenu.Notification.PopView();  // pop's off the "share?" popup

        if (isShareConfirmed)
        {
            // At most one repair step runs. An invalid session triggers login, and only a valid
            // session lacking publish rights triggers the permission request; the state is checked
            // again afterwards.
            if (!game.Director.FacebookClient.IsSessionValid)
            {
                yield return FacebookUtils.EnsureLoggedInAndUserRegistered(game, game.Director.FacebookClient, game.Director.CloudClient);
            }
            else if (!game.Director.FacebookClient.HasPublishPermissions)
            {
                yield return FacebookUtils.EnsurePublishPermissions(game, game.Director.FacebookClient);
            }

            // handle error states
            if ((game.Director.FacebookClient.IsSessionValid == false) ||
                (game.Director.FacebookClient.HasPublishPermissions == false)
            )
            {
                // we could have failed due to no login/permissions, or due to a user abort
                var errorMessageBox = game.GameMenu.Notification.PushView<MessageBoxView>();
                // Login is checked first, so a missing session decides the message even when
                // permissions are also missing.
                if (!game.Director.FacebookClient.IsSessionValid)
                {
                    errorMessageBox.ShowMessage(Language.Get("ERROR_NOT_LOGGED_STORY"), null, null, false);
                }
                else
                {
                    errorMessageBox.ShowMessage(Language.Get("ERROR_PERMISSIONS_STORY"), null, null, false);
                }

                // After dismissal, doShare below is false, so the flow ends with
                // didShareCallback(false).
                while (!errorMessageBox.Finished)
                {
                    yield return null;
                }
            }
        }

        // make sure we are actually setup and logged in -- otherwise we should abort the share
        var doShare = isShareConfirmed && 
                      game.Director.FacebookClient.IsSessionValid &&
                      game.Director.FacebookClient.HasPublishPermissions;

        if (doShare)
        {
            // show progress bar while the share is happening
            var progressView = game.GameMenu.Notification.PushView<ProgressView>();
            progressView.ShowMessage(NGUILocalization.Get("PROGRESS_SHARING"));

            // do the actual sharing, no pressure here
            yield return doShareCallback(err =>
            {
                // Reporting here depends on doShareCallback invoking this with null on success.
                // The PostToSocialService event fires only in that case.
                didShareCallback(err == null);
                if (err == null)
                {
                    game.Director.GameEventManager.FireEvent(GameEventType.PostToSocialService);
                }
            });

            // then clear progress bar
            progressView.Close();
        }
        else
        {
            didShareCallback(false);
        }
    }


    /// <summary>
    /// Placements 1, 2 and 3 map to the gold, silver and bronze titles. Zero, negatives and 4 or
    /// more get the diploma title.
    /// </summary>
    private static string GetMedalTitleFromPlacement(int placement)
    {
        if (placement == 1)
        {
            return Language.Get("GOLD_MEDAL");
        }

        if (placement == 2)
        {
            return Language.Get("SILVER_MEDAL");
        }

        if (placement == 3)
        {
            return Language.Get("BRONZE_MEDAL");
        }

        return Language.Get("DIPLOMA");
    }

    public static IEnumerator TweetScreenShotToTwitter(Game game, string message, Action<bool> didShareCallback)
    {
        yield break;
    }

    public static IEnumerator PostReplayToTwitter(Game game, int videoId, Hashtable metaData, Action<bool> didShareCallback)    
    {
        yield break;
    }

    public static IEnumerator PostReplayToFacebook(Game game, int videoId, Hashtable metaData, Action<bool> didShareCallback)
    {
        // The score entry must hold a boxed double, which is truncated; for example, 1234.9
        // becomes 1234. Missing keys fall back to 0 and to default names.
        var score = metaData.ContainsKey("score") ? (int)(double)metaData["score"] : 0;
        var character = metaData.ContainsKey("character") ? (string)metaData["character"] : "Matt";
        var board = metaData.ContainsKey("board") ? (string)metaData["board"] : "Woody";
        // The hashtag is appended to the localized template before formatting, so score, character
        // and board fill placeholders 0, 1 and 2.
        var message = string.Format(Language.Get("EVERYPLAY_MESSAGE") + " #SkylineSkaters", score, character, board);
        var link = "https://everyplay.com/videos/" + videoId;
        var didShare = false;
        // didShare is captured by the lambda and changes only if ShowMessageBox reports an
        // outcome.
        yield return ShowMessageBox(game, message, callback => {
            return game.Director.FacebookClient.PostLinkCr(message, link, callback);
        }, innerDidShare => {
            didShare = innerDidShare;
        });

        // The cloud record is submitted only after a successful post with a cached Facebook
        // profile. userId is null when there is no valid cloud user.
        if (didShare && game.Director.FacebookClient.CachedMe != null)
        {
            var cloudClient = game.Director.CloudClient;
            var userId = cloudClient.HasValidUser ? cloudClient.CachedMe.CloudId : null;
            // Runs on the fiber pool with its error ignored. This coroutine does not yield on it,
            // so didShareCallback below runs right away.
            FiberCtrl.Pool.Run(game.Director.CloudClient.SpecialEventSubmit(userId, videoId, metaData, game.Director.FacebookClient.CachedMe.Id, null, error =>
            {
            }), false);
        }

        didShareCallback(didShare);
    }

    public static IEnumerator PostToGooglePlus(Game game, string message, Action<bool> didShareCallback)
    {
        yield break;
    }
}
