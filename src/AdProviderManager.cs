/*
 * Chooses and shows interstitial and rewarded video ads for named locations in the game. It uses
 * per-location provider priority lists that come from a cloud service, are saved in player prefs,
 * and fall back to built-in defaults. Provider objects are registered once by
 * EnsureProvidersInitialized. The Show methods walk a location's priority list and try each
 * registered provider until one shows, pausing the game while the ad is up. Each show or failed
 * attempt is appended to a saved report queue, which a single background fiber sends to the cloud
 * client, and impression replies refresh the priority lists. Saved timestamps and counters control
 * how soon after install, and how often, ads appear.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class AdProviderManager
{
	/// <summary>
	/// Location keys index the priority maps, are compared by value in GetRewardAmountForLocation,
	/// and are passed to providers, reports and analytics, so they have to match the location keys
	/// in the cloud priority reply.
	/// </summary>
	public static string START_SESSION_LOCATION = "startSession";
	public static string SCENE_TRANSITIONS_LOCATION = "sceneTransitions";
	public static string FREE_COINS_LOCATION = "coins";
	public static string FREE_BOOST_LOCATION = "boost";
	public static string FREE_CONTINUE_LOCATION = "continue";
	public static string UFO_BOARD_LOCATION = "adc_ufo_board";
	public static string NINJA_BOARD_LOCATION = "adc_ninja_board";
	public static string OLD_SCHOOL_BOARD_LOCATION = "adc_old_school_board";
	public static string CLOUD_BUSTER_SCOOTER_LOCATION = "adc_cloud_buster_scooter";
	public static string BEST_DISTANCE_LOCATION = "nx_best_distance";
	public static string STORE_CLOSED_LOCATION = "nx_store_closed";
	public static string BOARD_TAB_LOCATION = "nx_board_tab";

	private Game game;
	/// <summary>
	/// Set once by EnsureProvidersInitialized and never cleared, so providers are registered at
	/// most once per manager.
	/// </summary>
	private bool isInitialized = false;
	/// <summary>
	/// True while ShowInterstitial is trying providers; it blocks a second interstitial and is
	/// polled by WaitForInterstitialToFinish.
	/// </summary>
	private bool interstitialIsShowing = false;

	/// <summary>
	/// Maps a location to its ordered provider list; UpdatePriorities replaces the whole dictionary
	/// rather than editing it.
	/// </summary>
	private Dictionary<string, List<AdProvider>> interstitialLocationsPriority;
	/// <summary>
	/// Only providers registered here can be shown; a priority entry with no registered object is
	/// skipped by the enumerators.
	/// </summary>
	private Dictionary<AdProvider, AdProviderInterstitials> interstitialProviders;
	private Dictionary<string, List<AdProvider>> videoLocationsPriority;
	private Dictionary<AdProvider, AdProviderVideos> videoProviders;

	/// <summary>
	/// The four locations that IsInAppPreviewLocation recognises.
	/// </summary>
	private List<string> inappPreviewLocations = new List<string> ( new string[] { UFO_BOARD_LOCATION, NINJA_BOARD_LOCATION,
			OLD_SCHOOL_BOARD_LOCATION, CLOUD_BUSTER_SCOOTER_LOCATION} );

	/// <summary>
	/// Lets only one UpdatePriority fiber run at a time when foreground events overlap.
	/// </summary>
	private bool updatePriorityInProgress = false;

	/// <summary>
	/// Saved by PauseGame and restored by ResumeGame; a second PauseGame before ResumeGame would
	/// save the already paused values, so the calls must alternate.
	/// </summary>
	private float orgTimeScale = 1.0f;
	private bool orgGamePaused;

	public AdProviderManager( Game game )
	{
		this.game = game;

		// Saved lists, or defaults when nothing is stored, are loaded first so ads can be routed
		// before the cloud reply arrives.
		this.interstitialLocationsPriority = this.PersistedInterstitialLocationsPriority;
		this.videoLocationsPriority = this.PersistedVideoLocationsPriority;

		// The refresh touches only the priority maps, not the provider maps created below.
		FiberCtrl.Pool.Run( UpdatePriority(), false );

		this.interstitialProviders = new Dictionary<AdProvider, AdProviderInterstitials>();
		this.videoProviders = new Dictionary<AdProvider, AdProviderVideos>();

		// Save the install time if this is the first time we've initialized the ad providers.
		PersistedFirstInstallTime = DateTime.UtcNow;

		// Create some delegates
		ActivityManager.onResumeEvent += ApplicationWillEnterForeground;
	}

	/// <summary>
	/// Bound to the resume event in the constructor; each return to the foreground asks for fresh
	/// priorities, and the in-progress flag drops the request if one is already running.
	/// </summary>
	private void ApplicationWillEnterForeground()
	{
		FiberCtrl.Pool.Run( UpdatePriority (), false );
	}

	/// <summary>
	/// Registers provider objects on the first call only; on later calls the guard returns at once.
	/// </summary>
	public void EnsureProvidersInitialized()
	{
		if ( this.isInitialized )
			return;

		// Set it initialized first so that any callback doesn't get this called repeatedly
		this.isInitialized = true;

		// Interstitials need a non-paying user and a capable device; this paying check runs once,
		// while ShowInterstitial checks PayingUser again on every call.
		if ( !this.Settings.PayingUser && !SystemInfoHelper.IsLowPerformanceDevice() )
		{
			this.interstitialProviders[AdProvider.AmazonAds] = new AmazonAdsInterstitials();
		}

		// Video providers depend only on device performance, so paying users can still get
		// rewarded videos.
		if ( !SystemInfoHelper.IsLowPerformanceDevice() )
		{
			this.videoProviders[AdProvider.AmazonAds] = new AmazonAdsVideos();
		}
	}

	/// <summary>
	/// Fetches location priorities from the cloud client and applies them. A second call while one
	/// is running exits at once.
	/// </summary>
	private IEnumerator UpdatePriority()
	{
		if ( this.updatePriorityInProgress )
			yield break;

		yield return new Fiber.OnExit( delegate()
		{
			this.updatePriorityInProgress = false;
		});

		// The flag is set only after the OnExit delegate that clears it has been registered.
		this.updatePriorityInProgress = true;

		// Waits, resuming each time the fiber runs, until the cloud client exists and has a valid
		// device.
		while ( this.CloudClient == null || !this.CloudClient.HasValidDevice )
			yield return null;

		// On error the current priority maps stay as they are.
		yield return this.CloudClient.AdsGetPriority( delegate(object err, Dictionary<string, Dictionary<string,List<string>>> priorities)
		{
			if ( err == null )
			{
				UpdatePriorities( priorities );
			}
			else
			{
			}
		});
	}

	/// <summary>
	/// Rebuilds both maps from the reply, whose outer keys are ad types and inner keys are
	/// locations. Provider names that are not AdProvider members are dropped, matched
	/// case-sensitively. An ad type missing from the reply gives an empty map, which is saved too.
	/// Example: a reply with only a video entry mapping coins to one unknown name gives coins an
	/// empty list and leaves no interstitial location with any provider.
	/// </summary>
	void UpdatePriorities(Dictionary<string, Dictionary<string,List<string>>> priorities)
	{
		this.interstitialLocationsPriority = new Dictionary<string, List<AdProvider>>();
		if ( priorities.ContainsKey( "interstitial" ) )
		{
			foreach( KeyValuePair<string, List<string>> keyValue in priorities["interstitial"] )
			{
				this.interstitialLocationsPriority[ keyValue.Key ] = new List<AdProvider>();
				foreach( string pName in keyValue.Value )
				{
					if ( Enum.IsDefined(typeof(AdProvider), pName) )
						this.interstitialLocationsPriority[ keyValue.Key ].Add( (AdProvider)Enum.Parse( typeof(AdProvider), pName ) );
				}
			}
		}
		// Saving here means the next construction starts from this reply instead of the defaults.
		this.PersistedInterstitialLocationsPriority = this.interstitialLocationsPriority;

		this.videoLocationsPriority = new Dictionary<string, List<AdProvider>>();
		if ( priorities.ContainsKey( "video" ) )
		{
			foreach( KeyValuePair<string, List<string>> keyValue in priorities["video"] )
			{
				this.videoLocationsPriority[ keyValue.Key ] = new List<AdProvider>();
				foreach( string pName in keyValue.Value )
				{
					if ( Enum.IsDefined(typeof(AdProvider), pName) )
						this.videoLocationsPriority[ keyValue.Key ].Add( (AdProvider)Enum.Parse( typeof(AdProvider), pName ) );
				}
			}
		}
		this.PersistedVideoLocationsPriority = this.videoLocationsPriority;
	}

	/// <summary>
	/// Used only when nothing is stored. Session-start and scene-transition each get the single
	/// built-in provider, each in its own copied list.
	/// </summary>
	Dictionary<string, List<AdProvider>> DefaultInterstitialLocationsPriority
	{
		get
		{
			List<AdProvider> common = new List<AdProvider>( new AdProvider[] { AdProvider.AmazonAds } );

			Dictionary<string, List<AdProvider>> ret = new Dictionary<string, List<AdProvider>>
			{
				{ AdProviderManager.START_SESSION_LOCATION, new List<AdProvider>( common ) },
				{ AdProviderManager.SCENE_TRANSITIONS_LOCATION, new List<AdProvider>( common ) }
			};
			return ret;
		}
	}

	/// <summary>
	/// Each get parses the stored JSON into a new dictionary, so a change takes effect only when it
	/// is assigned back through the setter. Unknown provider names are dropped as in
	/// UpdatePriorities, and an empty stored string returns the defaults.
	/// </summary>
	Dictionary<string, List<AdProvider>> PersistedInterstitialLocationsPriority
	{
		get
		{
			string priorityJson = TactilePlayerPrefs.GetSecuredString( "AdProviderManagerInterstitialLocationsPriority", string.Empty );
			if ( priorityJson.Length > 0 )
			{
				Dictionary<string, List<AdProvider>> ret = new Dictionary<string, List<AdProvider>>();
				Hashtable jsonTable = MiniJsonExtensions.hashtableFromJson( priorityJson );
				foreach( DictionaryEntry kv in jsonTable )
				{
					ret.Add( (string)kv.Key, new List<AdProvider>() );
					foreach( string pName in (System.Collections.ArrayList)kv.Value )
					{
						if ( Enum.IsDefined(typeof(AdProvider), pName) )
							ret[ (string)kv.Key ].Add( (AdProvider)Enum.Parse( typeof(AdProvider), pName ) );
					}
				}
				return ret;
			}
			else
				return this.DefaultInterstitialLocationsPriority;
		}
		set
		{
			// Null stores an empty string, which makes the next get return the defaults.
			if ( value != null )
			{
				Hashtable jsonTable = new Hashtable();
				foreach( KeyValuePair<string, List<AdProvider>> kv in value )
				{
					System.Collections.ArrayList innerTable = new System.Collections.ArrayList();
					foreach( AdProvider provider in kv.Value )
					{
						// Providers are stored by enum name, so renaming an enum member drops it
						// from saved lists on the next read.
						innerTable.Add( provider.ToString() );
					}
					jsonTable.Add( kv.Key, innerTable );
				}
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerInterstitialLocationsPriority", jsonTable.toJson() );
			}
			else
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerInterstitialLocationsPriority", string.Empty );
		}
	}

	/// <summary>
	/// Every default video location has an empty list, so no rewarded video can show until a stored
	/// or cloud priority names a provider.
	/// </summary>
	Dictionary<string, List<AdProvider>> DefaultVideoLocationsPriority
	{
		get
		{
			List<AdProvider> common = new List<AdProvider>();

			Dictionary<string, List<AdProvider>> ret = new Dictionary<string, List<AdProvider>>
			{
				{ AdProviderManager.FREE_BOOST_LOCATION, new List<AdProvider>( common ) },
				{ AdProviderManager.FREE_COINS_LOCATION, new List<AdProvider>( common ) },
				{ AdProviderManager.FREE_CONTINUE_LOCATION, new List<AdProvider>( common ) }
			};
			return ret;
		}
	}

	/// <summary>
	/// Same parsing and defaults as the interstitial property, under its own prefs key.
	/// </summary>
	Dictionary<string, List<AdProvider>> PersistedVideoLocationsPriority
	{
		get
		{
			string priorityJson = TactilePlayerPrefs.GetSecuredString( "AdProviderManagerVideoLocationsPriority", string.Empty );
			if ( priorityJson.Length > 0 )
			{
				Dictionary<string, List<AdProvider>> ret = new Dictionary<string, List<AdProvider>>();
				Hashtable jsonTable = MiniJsonExtensions.hashtableFromJson( priorityJson );
				foreach( DictionaryEntry kv in jsonTable )
				{
					ret.Add( (string)kv.Key, new List<AdProvider>() );
					foreach( string pName in (System.Collections.ArrayList)kv.Value )
					{
						if ( Enum.IsDefined(typeof(AdProvider), pName) )
							ret[ (string)kv.Key ].Add( (AdProvider)Enum.Parse( typeof(AdProvider), pName ) );
					}
				}
				return ret;
			}
			else
				return this.DefaultVideoLocationsPriority;
		}
		set
		{
			if ( value != null )
			{
				Hashtable jsonTable = new Hashtable();
				foreach( KeyValuePair<string, List<AdProvider>> kv in value )
				{
					System.Collections.ArrayList innerTable = new System.Collections.ArrayList();
					foreach( AdProvider provider in kv.Value )
					{
						innerTable.Add( provider.ToString() );
					}
					jsonTable.Add( kv.Key, innerTable );
				}
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerVideoLocationsPriority", jsonTable.toJson() );
			}
			else
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerVideoLocationsPriority", string.Empty );
		}
	}

	/// <summary>
	/// Returns 1 for each of the six rewarded locations and 0 for any other string. The == on
	/// strings compares their contents.
	/// </summary>
	int GetRewardAmountForLocation(string location)
	{
		int reward = 0;

		if ( location == AdProviderManager.FREE_COINS_LOCATION )
		{
			reward = 1;
		}
		else if ( location == AdProviderManager.FREE_BOOST_LOCATION )
		{
			reward = 1;
		}
		else if ( location == AdProviderManager.FREE_CONTINUE_LOCATION )
		{
			reward = 1;
		}
		else if ( location == AdProviderManager.BEST_DISTANCE_LOCATION )
		{
			reward = 1;
		}
		else if ( location == AdProviderManager.STORE_CLOSED_LOCATION )
		{
			reward = 1;
		}
		else if ( location == AdProviderManager.BOARD_TAB_LOCATION )
		{
			reward = 1;
		}

		return reward;
	}

	/// <summary>
	/// Saves the time scale and paused state before overriding them, so ResumeGame can restore what
	/// was there rather than forcing unpaused.
	/// </summary>
	void PauseGame()
	{
		this.orgTimeScale = Time.timeScale;
		this.orgGamePaused = this.game.Paused;

		this.game.Paused = true;
		Time.timeScale = 0.0f;
		this.game.MusicPlayer.Pause();
	}

	/// <summary>
	/// Restores the values saved by the most recent PauseGame.
	/// </summary>
	void ResumeGame()
	{
		this.game.Paused = this.orgGamePaused;
		Time.timeScale = this.orgTimeScale;
		this.game.MusicPlayer.Resume();
	}

	/// <summary>
	/// Tries providers in priority order until one shows. The game is paused and audio muted only
	/// once a provider reports setup. rewardAmount gets 0 up front when the location is
	/// unavailable, or the location's reward or 0 from inside the show callback.
	/// </summary>
	public IEnumerator ShowVideo( string location, Action<int> rewardAmount )
	{
		bool didShow = false;

		// With reportNotAvailable true, an unavailable location also queues one request report per
		// registered provider before the zero reward.
		if ( !this.IsVideoAvailable(location, true) )
		{
			rewardAmount( 0 );
		}
		else
		{
			// Built before the loop, so the order of providers tried is fixed when the show
			// starts.
			List<AdProviderVideos> prioritizedProviders = new List<AdProviderVideos>( this.EnumeratePrioritizedVideoProviders( location ) );
			foreach( AdProviderVideos provider in prioritizedProviders )
			{
				// Each push is matched by the pop after the show returns, bracketing the time the
				// ad holds the screen.
				ActivityManager.PushIgnoreNextOnResumeEventIfNoNewIntent();
				yield return provider.Show( location, delegate(bool didSetup, bool didComplete)
				{
					// On a setup failure didShow stays false, so the loop reports a request and
					// moves to the next provider.
					if ( !didSetup )
						return false;

					WebNavigationView.CloseAnyWebViews();

					didShow = true;
					this.PauseGame();

		            AudioListener.volume = 0.0f;

		            ActivityManager.SetAdIsVisible(true);

					// Example: a completed coins video passes 1, an incomplete one passes 0, and a
					// location outside the reward list passes 0 either way.
					rewardAmount( didComplete ? this.GetRewardAmountForLocation( location ) : 0 );

					// Completed views count as impressions and go to analytics; incomplete ones
					// are reported only as requests.
					if ( didComplete )
					{
						this.ReportImpression( "video", location, this.GetAdProviderEnumFromVideoProvider( provider ) );
						this.Analytics.LogVideoRewardImpression( location, this.GetAdProviderEnumFromVideoProvider( provider ).ToString() );
					}
					else
						this.ReportRequest( "video", location, this.GetAdProviderEnumFromVideoProvider( provider ) );

					return true;
				});
				ActivityManager.PopIgnoreNextOnResumeEventIfNoNewIntent();

	            // Volume and the visible flag are reset after every provider attempt, whether it
	            // showed or not.
	            AudioListener.volume = 1.0f;
	            ActivityManager.SetAdIsVisible(false);

				// Stops at the first provider that showed; ResumeGame pairs with the PauseGame
				// done in the callback.
				if ( didShow )
				{
					this.ResumeGame();
					break;
				}
				else
					this.ReportRequest( "video", location, this.GetAdProviderEnumFromVideoProvider( provider ) );
			}
		}
	}

	/// <summary>
	/// Yields the registered video providers for a location in priority order. An unknown location,
	/// or an empty provider map before EnsureProvidersInitialized, yields nothing.
	/// </summary>
	IEnumerable<AdProviderVideos> EnumeratePrioritizedVideoProviders(string location)
	{
		if ( this.videoLocationsPriority.ContainsKey(location) )
		{
			foreach ( AdProvider provider in this.videoLocationsPriority[location] )
			{
				if ( this.videoProviders.ContainsKey( provider ) )
				{
					yield return this.videoProviders[provider];
				}
			}
		}
	}

	/// <summary>
	/// Reverse lookup by reference; returns AdProvider.Unknown for an object that is not
	/// registered.
	/// </summary>
	AdProvider GetAdProviderEnumFromVideoProvider( AdProviderVideos provider )
	{
		foreach( KeyValuePair<AdProvider, AdProviderVideos> kv in this.videoProviders )
		{
			if ( kv.Value == provider )
				return kv.Key;
		}
		return AdProvider.Unknown;
	}

	public bool IsInAppPreviewLocation( string location )
	{
		return ( this.inappPreviewLocations.IndexOf( location ) != -1 );
	}

	/// <summary>
	/// Returns true as soon as any registered provider, in priority order, reports the location
	/// available. Otherwise, when asked, it queues a request report for each registered provider.
	/// </summary>
	public bool IsVideoAvailable( string location, bool reportNotAvailable )
	{
		foreach( AdProviderVideos provider in this.EnumeratePrioritizedVideoProviders( location ) )
		{
			if ( provider.IsAvailable( location ) )
				return true;
		}

		if ( reportNotAvailable )
		{
			// Report this location to reporting systems
			foreach( AdProviderVideos provider in this.EnumeratePrioritizedVideoProviders( location ) )
			{
				this.ReportRequest( "video", location, this.GetAdProviderEnumFromVideoProvider( provider ) );
			}
		}

		return false;
	}

	/// <summary>
	/// Binds a fixed location to IsVideoAvailable; the other paired methods below do the same for
	/// ShowVideo and their own locations.
	/// </summary>
	public bool IsFreeBoostVideoAvailable( bool reportNotAvailable )
	{
		return this.IsVideoAvailable( FREE_BOOST_LOCATION, reportNotAvailable );
	}

	public IEnumerator ShowFreeBoostVideo( Action<int> rewardAmount )
	{
		return ShowVideo(FREE_BOOST_LOCATION, rewardAmount);
	}

	public bool IsFreeCoinsVideoAvailable( bool reportNotAvailable )
	{
		return this.IsVideoAvailable( FREE_COINS_LOCATION, reportNotAvailable );
	}

	public IEnumerator ShowFreeCoinsVideo( Action<int> rewardAmount )
	{
		return ShowVideo(FREE_COINS_LOCATION, rewardAmount);
	}

	public bool IsFreeContinueVideoAvailable( bool reportNotAvailable )
	{
		return this.IsVideoAvailable( FREE_CONTINUE_LOCATION, reportNotAvailable );
	}

	public IEnumerator ShowFreeContinueVideo( Action<int> rewardAmount )
	{
		return ShowVideo(FREE_CONTINUE_LOCATION, rewardAmount);
	}

	/// <summary>
	/// Shows a video after every Nth run that ends below the best distance, where N is the
	/// configured beat-score fail frequency. It returns true only when the video was started.
	/// </summary>
	public bool ShowBestDistanceVideo()
	{
		if ( this.IsVideoAvailable( BEST_DISTANCE_LOCATION, true ) )
		{
			if ( this.game.Session != null && this.game.Session.SkateDistanceDisplayValue < this.game.Director.UserSettings.Stats.BestDistance )
			{
				this.PersistedDistanceRecordFail++;
				if ( this.PersistedDistanceRecordFail >= this.Config.NativexBeatScoreFailFrequency )
				{
					this.PersistedDistanceRecordFail = 0;
					FiberCtrl.Pool.Run( this.ShowVideo( BEST_DISTANCE_LOCATION, delegate(int reward)
					{
					} ), false );
					return true;
				}
			}
			else
			{
				this.PersistedDistanceRecordFail = 0;
			}
		}
		return false;
	}

	/// <summary>
	/// Counts store closings, but only while a video is available. On reaching the configured
	/// frequency it resets the count and plays the video; with frequency 4, the fourth counted
	/// closing plays it.
	/// </summary>
	public void ShowStoreClosedVideo()
	{
		if ( !this.IsVideoAvailable( STORE_CLOSED_LOCATION, true ) )
		{
			return;
		}

		this.PersistedClosedCount++;

		if ( this.PersistedClosedCount >= this.Config.NativexBuyCurrencyViewFrequency )
		{
			this.PersistedClosedCount = 0;
			FiberCtrl.Pool.Run( this.ShowVideo( STORE_CLOSED_LOCATION, delegate(int reward)
			{
			} ), false );
		}
		else
		{
		}
	}

	public bool IsBoardTabVideoAvailable( bool reportNotAvailable )
	{
		return this.IsVideoAvailable( BOARD_TAB_LOCATION, reportNotAvailable );
	}

	/// <summary>
	/// Runs the board-tab video in the background and discards its reward; ShowVideo's own
	/// availability check decides whether anything shows.
	/// </summary>
	public void ShowBoardTabVideo()
	{
		FiberCtrl.Pool.Run( this.ShowVideo( BOARD_TAB_LOCATION, delegate(int reward)
		{
		} ), false );
	}

	/// <summary>
	/// Same filtering as the video enumerator, over the interstitial maps.
	/// </summary>
	IEnumerable<AdProviderInterstitials> EnumeratePrioritizedInterstialProviders(string location)
	{
		if ( this.interstitialLocationsPriority.ContainsKey(location) )
		{
			foreach ( AdProvider provider in this.interstitialLocationsPriority[location] )
			{
				if ( this.interstitialProviders.ContainsKey( provider ) )
				{
					yield return this.interstitialProviders[provider];
				}
			}
		}
	}

	/// <summary>
	/// Reverse lookup by reference; unregistered objects map to AdProvider.Unknown.
	/// </summary>
	AdProvider GetAdProviderEnumFromInterstitialProvider( AdProviderInterstitials provider )
	{
		foreach( KeyValuePair<AdProvider, AdProviderInterstitials> kv in this.interstitialProviders )
		{
			if ( kv.Value == provider )
				return kv.Key;
		}
		return AdProvider.Unknown;
	}

	/// <summary>
	/// Shows one interstitial if the rank meets the threshold, the user is not paying and none is
	/// already showing. didShowCallback reports whether any provider showed.
	/// </summary>
	public IEnumerator ShowInterstitial( string location, int rank, int requiredRank, bool requireCached, Action<bool> didShowCallback )
	{
		if ( rank < requiredRank || this.Settings.PayingUser || this.interstitialIsShowing )
		{
			didShowCallback( false );
			yield break;
		}

		bool didShow = false;
		DateTime now = DateTime.UtcNow;
		// Example: last shown at 10:00:00 with a 120 s minimum, a call at 10:01:00 (60 s) is
		// refused and one at 10:02:01 (121 s) proceeds. A clock set earlier than the stored time
		// also proceeds, and a never-set time counts from DateTime.MinValue, so it passes.
		if ( this.AreAdsEnabled && ((now - this.PersistedLastInterstitialShown).TotalSeconds > this.Config.MinSecondsBetweenInterstitials || (now < this.PersistedLastInterstitialShown)) )
		{
			this.interstitialIsShowing = true;

			foreach( AdProviderInterstitials provider in this.EnumeratePrioritizedInterstialProviders( location ) )
			{
				ActivityManager.PushIgnoreNextOnResumeEventIfNoNewIntent();
				// The callback accepts the show only while the main menu is active; otherwise
				// didShow stays false and the next provider is tried.
				yield return provider.Show( location, requireCached, delegate()
				{
					if( !MainMenuView.IsMainMenuActive )
						return false;

					this.PauseGame();
					didShow = true;
					return true;
				});
				ActivityManager.PopIgnoreNextOnResumeEventIfNoNewIntent();

				if ( didShow )
				{
					this.ResumeGame();
					// The time is stamped only on success, so a location with no fill does not
					// restart the spacing timer.
					this.PersistedLastInterstitialShown = DateTime.UtcNow;
					this.ReportImpression( "interstitial", location, this.GetAdProviderEnumFromInterstitialProvider( provider ) );
					this.Analytics.LogImageInterImpression( location, this.GetAdProviderEnumFromInterstitialProvider( provider ).ToString() );
					break;
				}
				else
					this.ReportRequest( "interstitial", location, this.GetAdProviderEnumFromInterstitialProvider( provider ) );
			}
		}

		// Reached from both the show and no-show branches, so the flag clears and the callback
		// fires once.
		this.interstitialIsShowing = false;
		didShowCallback( didShow );
	}

	/// <summary>
	/// Scene transitions require a cached ad and use the general rank threshold.
	/// </summary>
	public IEnumerator ShowSceneTransitionsInterstitial( int rank, Action<bool> didShowCallback )
	{
		return this.ShowInterstitial( SCENE_TRANSITIONS_LOCATION, rank, this.Config.RankRequiredForInterstitials, true, didShowCallback );
	}

	public IEnumerator ShowStartSessionInterstitial( int rank, Action<bool> didShowCallback )
	{
		// The very first session skips its interstitial and clears the flag, so start-session ads
		// begin from the second session.
		if ( !this.PersistedIsFirstSession )
		{
			yield return this.ShowInterstitial( START_SESSION_LOCATION, rank, this.Config.RankRequiredForStartSessionInterstitials, false, didShowCallback );
		}
		else
		{
			this.PersistedIsFirstSession = false;
			didShowCallback( false );
			yield break;
		}
	}

	/// <summary>
	/// Reads the saved queue, appends, writes it back, then starts draining. ReportRequest does the
	/// same with IsImpression false.
	/// </summary>
	void ReportImpression( string adType, string adLocation, AdProvider provider )
	{
		List<ReportInfo> reports = this.PersistedReportInfo;
		reports.Add( new ReportInfo { AdType=adType, AdLocation=adLocation, Provider=provider.ToString(), IsImpression=true } );
		this.PersistedReportInfo = reports;
		this.ProcessQueuedReports();
	}

	void ReportRequest( string adType, string adLocation, AdProvider provider )
	{
		List<ReportInfo> reports = this.PersistedReportInfo;
		reports.Add( new ReportInfo { AdType=adType, AdLocation=adLocation, Provider=provider.ToString(), IsImpression=false } );
		this.PersistedReportInfo = reports;
		this.ProcessQueuedReports();
	}

	/// <summary>
	/// Removes the head and saves the shortened queue before the report is sent. Until it succeeds
	/// or FailedToSubmitReport adds it back, the report is held only in memory.
	/// </summary>
	ReportInfo GetNextReportToSubmit()
	{
		List<ReportInfo> reports = this.PersistedReportInfo;
		if ( reports.Count == 0 )
			return null;

		ReportInfo ret = reports[0];
		reports.RemoveAt(0);
		this.PersistedReportInfo = reports;

		return ret;
	}

	/// <summary>
	/// Re-queues at the tail, so a failed report moves behind any added in the meantime.
	/// </summary>
	void FailedToSubmitReport( ReportInfo report )
	{
		List<ReportInfo> reports = this.PersistedReportInfo;
		reports.Add( report );
		this.PersistedReportInfo = reports;
	}

	/// <summary>
	/// The queue is stored as a JSON array; an empty string reads as a new empty list, and each get
	/// returns a fresh copy.
	/// </summary>
	List<ReportInfo> PersistedReportInfo
	{
		get
		{
			string reportInfoJson = TactilePlayerPrefs.GetSecuredString( "AdProviderManagerReportInfo", string.Empty );
			if ( reportInfoJson.Length > 0 )
			{
				return JsonSerializer.ArrayListToGenericList<ReportInfo>( MiniJsonExtensions.arrayListFromJson( reportInfoJson ) );
			}
			else
			{
				return new List<ReportInfo>();
			}
		}
		set {
			if ( value != null )
			{
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerReportInfo", JsonSerializer.GenericListToArrayList<ReportInfo>( value ).toJson() );
			}
			else
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerReportInfo", string.Empty );
		}
	}

	private bool processQueuedReportsInProgress = false;

	void ProcessQueuedReports()
	{
		FiberCtrl.Pool.Run( this.ProcessQueuedReportsCr(), false );
	}

	/// <summary>
	/// Sends queued reports one at a time. A call while another is running exits at once, but the
	/// loop re-reads the saved queue after each success, so reports added meanwhile are still sent.
	/// The first failure re-queues that report and stops; sending starts again on the next
	/// ReportImpression or ReportRequest.
	/// </summary>
	IEnumerator ProcessQueuedReportsCr()
	{
		if ( this.processQueuedReportsInProgress )
			yield break;

		yield return new Fiber.OnExit( delegate()
		{
			this.processQueuedReportsInProgress = false;
		});

		this.processQueuedReportsInProgress = true;

		while ( this.CloudClient == null || !this.CloudClient.HasValidDevice )
			yield return null;

		ReportInfo report = this.GetNextReportToSubmit();
		while ( report != null )
		{
			object error = null;
			if ( report.IsImpression )
			{
				// Impression replies carry fresh priorities, which are applied when there is no
				// error.
				yield return this.CloudClient.AdsReportImpression( report.AdType, report.AdLocation, report.Provider, delegate(object err, Dictionary<string, Dictionary<string,List<string>>> priorities ){
					error = err;
					if ( err == null )
						UpdatePriorities( priorities );
				}
				);
			}
			else
			{
				yield return this.CloudClient.AdsReportRequest( report.AdType, report.AdLocation, report.Provider, delegate(object err){
					error = err;
				}
				);
			}

			if ( error == null )
			{	// Reported successfully, moving on!
				report = this.GetNextReportToSubmit();
			}
			else
			{
				this.FailedToSubmitReport(report);
				report = null;
			}
		}
	}

	/// <summary>
	/// Stored to the second in a fixed format and parsed with the current culture; an absent value
	/// reads as DateTime.MinValue. The setter writes only when the key is absent, so the
	/// constructor records the first launch and later launches leave it unchanged.
	/// </summary>
	DateTime PersistedFirstInstallTime
	{
		get
		{
			string persistedFirstInstallTime = TactilePlayerPrefs.GetSecuredString( "AdProviderManagerFirstInstallTime", string.Empty );
			if ( persistedFirstInstallTime.Length > 0 )
			{
				return DateTime.ParseExact( persistedFirstInstallTime , "yyyy-MM-dd HH:mm:ss", null );
			}

			return DateTime.MinValue;
		}
		set
		{
			// Don't overwrite the first install time...
			if ( !TactilePlayerPrefs.HasKey( "AdProviderManagerFirstInstallTime" ) )
			{
				TactilePlayerPrefs.SetSecuredString( "AdProviderManagerFirstInstallTime", value.ToString( "yyyy-MM-dd HH:mm:ss" ) );
			}
		}
	}

	/// <summary>
	/// Reads as MinValue until the first interstitial shows, so the spacing check passes at once.
	/// </summary>
	DateTime PersistedLastInterstitialShown
	{
		get
		{
			string persistedLastAdShown = TactilePlayerPrefs.GetSecuredString( "AdProviderManagerLastAdShown", string.Empty );
			if ( persistedLastAdShown.Length > 0 )
			{
				return DateTime.ParseExact( persistedLastAdShown , "yyyy-MM-dd HH:mm:ss", null );
			}

			return DateTime.MinValue;
		}
		set
		{
			TactilePlayerPrefs.SetSecuredString( "AdProviderManagerLastAdShown", value.ToString( "yyyy-MM-dd HH:mm:ss" ) );
		}
	}

	/// <summary>
	/// Reads true until ShowStartSessionInterstitial first stores false.
	/// </summary>
	bool PersistedIsFirstSession
	{
		get
		{
			return TactilePlayerPrefs.GetBool( "AdProviderManagerIsFirstSession", true );
		}
		set
		{
			TactilePlayerPrefs.SetBool( "AdProviderManagerIsFirstSession", value );
		}
	}

	/// <summary>
	/// Saved, so the run count survives restarts; ShowBestDistanceVideo resets it to 0.
	/// </summary>
	int PersistedDistanceRecordFail
	{
		get
		{
			return TactilePlayerPrefs.GetInt( "AdProviderManagerBestDistance", 0 );
		}
		set
		{
			TactilePlayerPrefs.SetInt( "AdProviderManagerBestDistance", value );
		}
	}

	/// <summary>
	/// Saved count of store closings seen while a video was available.
	/// </summary>
	int PersistedClosedCount
	{
		get
		{
			return TactilePlayerPrefs.GetInt( "AdProviderManagerCurrencyViewClosedCount", 0 );
		}
		set
		{
			TactilePlayerPrefs.SetInt( "AdProviderManagerCurrencyViewClosedCount", value );
		}
	}

	/// Query methods

	public IEnumerator WaitForInterstitialToFinish()
	{
		// Yields until ShowInterstitial clears the flag; returns at once if no interstitial is
		// running.
		while( this.interstitialIsShowing )
			yield return null;
	}

	public bool InterstitialIsShowing
	{
		get
		{
			return this.interstitialIsShowing;
		}
	}

	/// <summary>
	/// Example: with a 3600 s minimum and an install time two hours earlier, 7200 &gt; 3600 gives
	/// true. A clock set earlier than the install time also gives true.
	/// </summary>
	public bool AreAdsEnabled
	{
		get
		{
			DateTime now = DateTime.UtcNow;
			return ( ( now - this.PersistedFirstInstallTime).TotalSeconds > this.Config.MinSecondsBeforeFirstAd || (now < this.PersistedFirstInstallTime ));
		}
	}

	/// <summary>
	/// Queue entry written with one-letter JSON keys; entries already saved used these keys, so the
	/// keys have to stay the same for those entries to read back.
	/// </summary>
	class ReportInfo
	{
		public ReportInfo()
		{
		}

		[JsonSerializable("t")]
		public String AdType { get; set; }
		[JsonSerializable("l")]
		public String AdLocation { get; set; }
		[JsonSerializable("p")]
		public String Provider { get; set; }
		[JsonSerializable("i")]
		public bool IsImpression { get; set; }
	}

	/// <summary>
	/// Resolved through the game's director on every access rather than cached; CloudClient can be
	/// null, which the fibers wait out.
	/// </summary>
	Configuration Config
	{
		get { return this.game.Director.ConfigurationManager.Config; }
	}

	CloudClient CloudClient
	{
		get { return this.game.Director.CloudClient; }
	}

	UserSettingsManager Settings
	{
		get { return this.game.Director.UserSettings; }
	}

	Analytics Analytics
	{
		get { return this.game.Director.Analytics; }
	}

	/// <summary>
	/// Returns true on every call, whatever state the providers are in.
	/// </summary>
	public bool AreAnyAdsCaching()
	{
		return true;
	}
}
