/*
 * Queues leaderboard scores and achievement unlocks in secured player prefs and sends them to Play
 * Games services one at a time once the player is signed in. Construction loads both queues and
 * starts a fiber that authenticates and then drains scores and then achievements. SubmitScore and
 * SubmitAchievement append an entry, persist it and start a drain of their own. Each network step
 * subscribes to a static GPGManager event, makes the call, polls every frame until a handler sets
 * a flag, then unsubscribes. The in-memory queues are the working state, and each change rewrites
 * the whole persisted JSON, so entries survive restarts until they are marked submitted. Share and
 * the leaderboard and achievement screens run the same authentication check first, with
 * interactive login allowed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using JsonSerializable = P31RestKit.JsonSerializable;
using Fiber = Fibers.Fiber;

public class GooglePlayClient
{
	private const string PREFS_LOCAL_SCORES				= "GooglePlayClientLocalScores";
	private const string PREFS_LOCAL_ACHIEVMENTS		= "GooglePlayClientLocalAchievements";

	
	/// <summary>
	/// Queued score entry. The short JSON keys in the attributes are the field names used in the
	/// persisted data, so they must match entries already saved.
	/// </summary>
	private class GooglePlayLocalScore
	{
#pragma warning disable 169
		public GooglePlayLocalScore()
		{
		}
#pragma warning restore 169

		[@JsonSerializable("id")] public string leaderboardId { get; set; }
		[@JsonSerializable("sc")] public long score { get; set; }
		[@JsonSerializable("su")] public bool submitted { get; set; }
	}
	private class GooglePlayLocalAchievement
	{
#pragma warning disable 169
		public GooglePlayLocalAchievement()
		{
		}
#pragma warning restore 169

		[@JsonSerializable("id")] public string id { get; set; }
		[@JsonSerializable("su")] public bool submitted { get; set; }
	}
	
	/// <summary>
	/// True while an authentication attempt waits for a GPGManager success or failure event. Only
	/// those two handlers clear it.
	/// </summary>
	private bool signingIn				= false;
	
	/// <summary>
	/// This flag and isSubmittingAchievements keep at most one drain fiber per queue. A second
	/// start returns at once.
	/// </summary>
	private bool isSubmittingScores		= false;
	private Dictionary<string, List<GooglePlayLocalScore>> localScores;

	private bool isSubmittingAchievements = false;
	private List<GooglePlayLocalAchievement> localAchievements;
	
	
	public GooglePlayClient()
	{
		// Each read of the persisted properties deserializes new objects, so these two fields are
		// the single working copy that handlers mark and later writes save.
		this.localScores		= PersistedLocalScores;
		this.localAchievements	= PersistedLocalAchievements;
		// Interactive login is offered only while the stored first-attempt flag is still true, and
		// true is its default when the key is absent. The flag is cleared right after, so later
		// constructions try silent sign-in only.
		FiberCtrl.Pool.Run(SignInAndSubmitUnsubmittedData(this.PersistedIsFirstSignInAttempt), false);
		this.PersistedIsFirstSignInAttempt = false;
	}
	
	private IEnumerator SignInAndSubmitUnsubmittedData(bool allowInteractiveLogin)
	{
		yield return this.AuthenticationCheck(allowInteractiveLogin);
		// Nothing is sent while signed out. Queued entries stay persisted for the next
		// construction or the next submit call.
		if(!PlayGameServices.isSignedIn())
		{
			yield break;
		}
		
		// The achievement drain starts only after the score drain fiber has finished, including
		// when it stopped on an error.
		yield return this.SubmitUnsubmittedScores();
		yield return this.SubmitUnsubmittedAchievements();
	}
	
	// authentication
	private IEnumerator AuthenticationCheck(bool allowInteractiveLogin)
	{
		if(PlayGameServices.isSignedIn())
		{
			yield break;
		}
		
		// Another check is already waiting, so this caller returns at once instead of joining it.
		// Callers must test isSignedIn afterwards, as every caller here does.
		if(this.signingIn)
		{
			yield break;
		}
		
		this.signingIn = true;
		
		// Both handlers only clear signingIn. The outcome is read afterwards from isSignedIn
		// rather than from the event.
		System.Action<string>	succeeded	= delegate(string obj)
		{
			this.signingIn = false;
		};
		System.Action<string>	failed		= delegate(string obj)
		{
			this.signingIn = false;
		};
		
		GPGManager.authenticationSucceededEvent += succeeded;
		GPGManager.authenticationFailedEvent	+= failed;
		
		PlayGameServices.attemptSilentAuthentication();
		while(this.signingIn)
		{
			yield return null;
		}

		// Falls back to the interactive flow only when silent sign-in ended without a session and
		// the caller allowed it. signingIn is set again so the same handlers, still subscribed,
		// end this second wait.
		if(allowInteractiveLogin && !PlayGameServices.isSignedIn())
		{
			this.signingIn = true;

			// The push/pop pair brackets the time the interactive sign-in UI is shown.
			ActivityManager.PushIgnoreNextOnResumeEventIfNoNewIntent();

			PlayGameServices.authenticate();
			while(this.signingIn)
			{
				yield return null;
			}

			ActivityManager.PopIgnoreNextOnResumeEventIfNoNewIntent ();
		}
		
		GPGManager.authenticationSucceededEvent -= succeeded;
		GPGManager.authenticationFailedEvent	-= failed;
	}
	

	
	public void SubmitScore(int score, string leaderboardId)
	{
		List<GooglePlayLocalScore> scores;
		if(!this.localScores.TryGetValue(leaderboardId, out scores))
		{
			scores = new List<GooglePlayLocalScore>();
			this.localScores[leaderboardId] = scores;
		}
		// Appends rather than replaces, so several scores for one leaderboard can wait. Saving
		// before the network call keeps the score if the app stops before it is submitted.
		scores.Add(new GooglePlayLocalScore{leaderboardId = leaderboardId, score = score, submitted = false});
		PersistedLocalScores = this.localScores;
		
		// If a drain is already running, this call returns at once. The running loop re-queries
		// GetUnsubmittedScore after each score, so it sends this one too.
		FiberCtrl.Pool.Run(this.SubmitUnsubmittedScores(), false);
	}
	
	/// <summary>
	/// Returns the first entry whose submitted flag is false, scanning leaderboards in dictionary
	/// order and each list oldest first. Returns null once all entries are submitted.
	/// </summary>
	private GooglePlayLocalScore GetUnsubmittedScore()
	{
		foreach(KeyValuePair<string,List<GooglePlayLocalScore>> scoresByLeaderboard in this.localScores)
		{
			foreach (GooglePlayLocalScore score in scoresByLeaderboard.Value)
			{
				if(!score.submitted)
				{
					return score;
				}
			}
		}
		return null;
	}
	
	private IEnumerator SubmitUnsubmittedScores()
	{
		if(this.isSubmittingScores)
		{
			yield break;
		}
		
		// The delegate handed to Fiber.OnExit resets the busy flag when the fiber ends, including
		// the early exit after a failed submission.
		yield return new Fiber.OnExit(delegate
		{
			this.isSubmittingScores = false;
		});
		this.isSubmittingScores = true;
		
		if(PlayGameServices.isSignedIn())
		{
			GooglePlayLocalScore unsubmittedScore = this.GetUnsubmittedScore();
			
			while(unsubmittedScore != null)
			{
				bool	completed	= false;
				string	error		= null;
				
				// On success the entry is marked and the whole dictionary is saved at once, so an
				// entry already accepted is not resent after a restart.
				System.Action<string, Dictionary<string, object>>	handlerSucces	= delegate (string leaderBoard, Dictionary<string, object> data) 
				{
					completed = true;
					unsubmittedScore.submitted = true;
					PersistedLocalScores = localScores;
				};
				// On failure only the error is recorded. The entry stays unsubmitted for a later
				// drain.
				System.Action<string, string>						handlerFailed	= delegate (string leaderBoard, string err)
				{
					completed = true;
					error = err;
				};
				
				GPGManager.submitScoreFailedEvent	+= handlerFailed;
				GPGManager.submitScoreSucceededEvent+= handlerSucces;
				PlayGameServices.submitScore(unsubmittedScore.leaderboardId, unsubmittedScore.score);

				while(!completed)
				{
					yield return null;
				}
				GPGManager.submitScoreFailedEvent	-= handlerFailed;
				GPGManager.submitScoreSucceededEvent-= handlerSucces;
				
				// The first failure ends the drain and also skips the trimming below. The
				// remaining entries wait for the next SubmitScore or the next construction.
				if(error != null)
				{
					yield break;
				}
				
				unsubmittedScore = this.GetUnsubmittedScore();
			}
		}
		
		
		// Keeps only the newest ten entries per leaderboard, whatever their submitted flag,
		// removing from the front where the oldest sit. For example, 13 entries give
		// scoresToRemove 3, so indexes 0 to 2 are removed. This step also runs when signed out.
		foreach(KeyValuePair<string,List<GooglePlayLocalScore>> scores in this.localScores)
		{
			int scoresToRemove = scores.Value.Count - 10;
			if(scoresToRemove > 0)
			{
				scores.Value.RemoveRange(0, scoresToRemove);
			}
		}
		
		PersistedLocalScores = this.localScores;
	}
	
	
	// persistence
	private static Dictionary<string, List<GooglePlayLocalScore>> PersistedLocalScores
	{
		get
		{
			// The stored form is one JSON object mapping each leaderboard id to an array of score
			// objects. An empty or missing string yields an empty dictionary.
			string persistedLocalScores = TactilePlayerPrefs.GetSecuredString(PREFS_LOCAL_SCORES, string.Empty);
			
			Dictionary<string, List<GooglePlayLocalScore>> scores = new Dictionary<string, List<GooglePlayLocalScore>>();
			
			if(persistedLocalScores.Length > 0)
			{
				Hashtable scoresByLeaderboard = MiniJsonExtensions.hashtableFromJson(persistedLocalScores);
				foreach(DictionaryEntry entry in scoresByLeaderboard)
				{
					scores.Add((string)entry.Key, JsonSerializer.ArrayListToGenericList<GooglePlayLocalScore>((ArrayList)entry.Value));
				}
			}
			
			return scores;
		}
		set
		{
			// Null is stored as an empty string, which the getter reads back as an empty
			// dictionary.
			if(value != null)
			{
				Hashtable scoresByLeaderboard = new Hashtable();
				foreach(KeyValuePair<string,List<GooglePlayLocalScore>> entry in value)
				{
					scoresByLeaderboard.Add(entry.Key, JsonSerializer.GenericListToArrayList(entry.Value));
				}
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORES, MiniJsonExtensions.toJson(scoresByLeaderboard));
			}
			else
			{
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_SCORES, string.Empty);
			}
		}
	}

	
	public void SubmitAchievement(string achievementID)
	{
		// There is no duplicate check, so the same id queued twice is sent twice. The achievement
		// list is never trimmed.
		this.localAchievements.Add(new GooglePlayLocalAchievement{id = achievementID, submitted = false});
		PersistedLocalAchievements = this.localAchievements;
		
		FiberCtrl.Pool.Run(this.SubmitUnsubmittedAchievements(), false);
	}
	
	private GooglePlayLocalAchievement GetUnsubmittedAchievement()
	{
		foreach (GooglePlayLocalAchievement achievement in this.localAchievements)
		{
			if(!achievement.submitted)
			{
				return achievement;
			}
		}
		return null;
	}
	
	private IEnumerator SubmitUnsubmittedAchievements()
	{
		// Sign-in is checked before the busy flag, so a signed-out call registers no exit delegate
		// and leaves the flag untouched.
		if(PlayGameServices.isSignedIn() == false)
		{
			yield break;
		}		
		
		
		if(this.isSubmittingAchievements)
		{
			yield break;
		}
		
		yield return new Fiber.OnExit(delegate
		{
			this.isSubmittingAchievements = false;
		});
		this.isSubmittingAchievements = true;
		
		
		
		GooglePlayLocalAchievement unsubmittedAchievement = this.GetUnsubmittedAchievement();
		
		while(unsubmittedAchievement != null)
		{
			bool	completed	= false;
			string	error		= null;
			
			// The entry is marked and saved only on success. A failure leaves it unsubmitted and
			// ends the loop below.
			System.Action<string, bool>	handlerSuccess	= delegate (string achievementId, bool unlocked) 
			{
				completed = true;
				unsubmittedAchievement.submitted = true;
				PersistedLocalAchievements = this.localAchievements;
			};
			System.Action<string, string>				handlerFailed	= delegate (string achievementId, string err)
			{
				completed = true;
				error = err;
			};
			
			GPGManager.unlockAchievementFailedEvent		+= handlerFailed;
			GPGManager.unlockAchievementSucceededEvent	+= handlerSuccess;
			PlayGameServices.unlockAchievement(unsubmittedAchievement.id, false);

			while(!completed)
			{
				yield return null;
			}
			GPGManager.unlockAchievementFailedEvent		-= handlerFailed;
			GPGManager.unlockAchievementSucceededEvent	-= handlerSuccess;
			
			if(error != null)
			{
				yield break;
			}
			
			// Re-querying picks up achievements queued by SubmitAchievement while this drain was
			// running.
			unsubmittedAchievement = this.GetUnsubmittedAchievement();
		}
	}
	
	// persistence
	private static List<GooglePlayLocalAchievement> PersistedLocalAchievements
	{
		get
		{
			// The stored form is a JSON array of achievement objects. An empty string yields an
			// empty list.
			string persistedLocalAchievements = TactilePlayerPrefs.GetSecuredString(PREFS_LOCAL_ACHIEVMENTS, string.Empty);
			if(persistedLocalAchievements.Length > 0)
			{
				ArrayList achievements = MiniJsonExtensions.arrayListFromJson(persistedLocalAchievements);
				return JsonSerializer.ArrayListToGenericList<GooglePlayLocalAchievement>(achievements);
			}
			else
			{
				return new List<GooglePlayLocalAchievement>();
			}
		}
		set
		{
			if(value != null)
			{
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_ACHIEVMENTS, MiniJsonExtensions.toJson(JsonSerializer.GenericListToArrayList(value)));
			}
			else
			{
				TactilePlayerPrefs.SetSecuredString(PREFS_LOCAL_ACHIEVMENTS, string.Empty);
			}
		}
	}
	
	// persistence
	private bool PersistedIsFirstSignInAttempt
	{
		get
		{
			// Defaults to true, so the first construction on a device may show interactive
			// sign-in.
			return TactilePlayerPrefs.GetBool("GooglePlayClientIsFirstSignInAttempt", true);
		}
		set
		{
			TactilePlayerPrefs.SetBool("GooglePlayClientIsFirstSignInAttempt", value);
		}
	}
	
	// sharing
	public IEnumerator Share(string message, string url, System.Action<bool> callback)
	{
		yield return this.AuthenticationCheck(true);
		
		// When sign-in fails, this returns without invoking callback, so callers get no result in
		// that case.
		if(PlayGameServices.isSignedIn() == false)
		{
			yield break;
		}
		
		yield return this.ShareCr(message, url, callback);
	}
	
	private IEnumerator ShareCr(string message, string url, System.Action<bool> callback)
	{
		bool done = false;
		bool succes = false;
		
		// A null or empty error counts as success. Any other string counts as failure.
		System.Action<string> finished = delegate(string error){
			done = true;
			succes = string.IsNullOrEmpty(error);
		};
		GPGManager.finishedSharingEvent	+= finished;
		
		PlayGameServices.showShareDialog(message, url);
		
		while(!done)
		{
			yield return null;
		}
		
		GPGManager.finishedSharingEvent -= finished;
		
		if(callback != null)
		{
			callback(succes);
		}
	}
	
	// ui display
	public void ShowLeaderboards()
	{
		FiberCtrl.Pool.Run(this.ShowLeaderboardsCr(), false);
	}
	
	private IEnumerator ShowLeaderboardsCr()
	{
		yield return this.AuthenticationCheck(true);
		if(PlayGameServices.isSignedIn() == false)
		{
			yield break;
		}

		// Pushed only after authentication succeeds. The exit delegate pops it when the fiber ends
		// after the show call.
		ActivityManager.PushIgnoreNextOnResumeEventIfNoNewIntent();
		yield return new Fiber.OnExit (
			() => 
			{
				ActivityManager.PopIgnoreNextOnResumeEventIfNoNewIntent();
			}
		);

		PlayGameServices.showLeaderboards();
	}
	
	public void ShowAchievements()
	{
		FiberCtrl.Pool.Run(this.ShowAchievementsCr(), false);
	}
	private IEnumerator ShowAchievementsCr()
	{
		yield return this.AuthenticationCheck(true);
		if(PlayGameServices.isSignedIn() == false)
		{
			yield break;
		}

		ActivityManager.PushIgnoreNextOnResumeEventIfNoNewIntent();
		yield return new Fiber.OnExit (
			() => 
			{
				ActivityManager.PopIgnoreNextOnResumeEventIfNoNewIntent();
			}
		);

		PlayGameServices.showAchievements();
	}

}
