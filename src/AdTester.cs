/*
 * Click handlers that trigger each kind of ad through the game's AdProviderManager, reached via
 * the Game found in Awake. Interstitial and rewarded-video coroutines run on FiberCtrl.Pool with
 * callbacks that ignore the result, and rewarded videos are first checked for availability. Awake
 * must run before any click, because Director dereferences game.
 */
using UnityEngine;

public class AdTester : MonoBehaviour
{
	private Game game;

	public AdTester ()
	{}

	/// <summary>
	/// Director is looked up through game on every access, so it uses whatever Director the Game
	/// holds at click time. It throws if Awake found no Game.
	/// </summary>
	private GameDirector Director { get { return game.Director;	} }

	public void Awake()
	{
		// FindObjectOfType returns an active Game in the scene, or null if there is none.
		game = (Game) FindObjectOfType(typeof(Game));
	}	

	public void StartSessionClicked( UIEvent e )
	{
		// The callback discards didShow, so whether the interstitial appeared is never observed.
		FiberCtrl.Pool.Run( Director.AdProviderManager.ShowStartSessionInterstitial( 99, didShow => {} ) );
	}

	public void SceneTransitionsClicked( UIEvent e )
	{
		FiberCtrl.Pool.Run( Director.AdProviderManager.ShowSceneTransitionsInterstitial( 99, didShow => {} ) );
	}
	
	public void BoostClicked( UIEvent e )
	{
		if( Director.AdProviderManager.IsFreeBoostVideoAvailable( true ) )
		{
			// Nothing happens on click when no video is available.
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowFreeBoostVideo( rewardAmount => {} ) );
		}
	}

	public void CoinsClicked( UIEvent e )
	{
		if( Director.AdProviderManager.IsFreeCoinsVideoAvailable( true ) )
		{
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowFreeCoinsVideo( rewardAmount => {} ) );
		}
	}

	public void ContinueClicked( UIEvent e )
	{
		if( Director.AdProviderManager.IsFreeContinueVideoAvailable( true ) )
		{
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowFreeContinueVideo( rewardAmount => {} ) );
		}
	}

	public void KiipRankUpClicked( UIEvent e )
	{
	}

	public void KiipBoardBoughtClicked( UIEvent e )
	{
	}

	public void BestDistanceUnsurpassedClicked( UIEvent e )
	{
		// These show methods are called directly rather than run on the fiber pool.
		Director.AdProviderManager.ShowBestDistanceVideo();
	}

	public void BoardTabClicked( UIEvent e )
	{
		Director.AdProviderManager.ShowBoardTabVideo();
	}

	public void StoreClosedClicked( UIEvent e )
	{
		Director.AdProviderManager.ShowStoreClosedVideo();
	}

	public void PreviewCloudBusterClicked( UIEvent e )
	{
		// Preview handlers use the generic IsVideoAvailable/ShowVideo pair, keyed by a location
		// constant.
		if( Director.AdProviderManager.IsVideoAvailable( AdProviderManager.CLOUD_BUSTER_SCOOTER_LOCATION, true ) )
		{
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowVideo( AdProviderManager.CLOUD_BUSTER_SCOOTER_LOCATION, rewardAmount => {} ) );
		}
	}

	public void PreviewNinjaClicked( UIEvent e )
	{
		if( Director.AdProviderManager.IsVideoAvailable( AdProviderManager.NINJA_BOARD_LOCATION, true ) )
		{
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowVideo( AdProviderManager.NINJA_BOARD_LOCATION, rewardAmount => {} ) );
		}
	}

	public void PreviewOldSchoolClicked( UIEvent e )
	{
		if( Director.AdProviderManager.IsVideoAvailable( AdProviderManager.OLD_SCHOOL_BOARD_LOCATION, true ) )
		{
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowVideo( AdProviderManager.OLD_SCHOOL_BOARD_LOCATION, rewardAmount => {} ) );
		}
	}

	public void PreviewUFOClicked( UIEvent e )
	{
		if( Director.AdProviderManager.IsVideoAvailable( AdProviderManager.UFO_BOARD_LOCATION, true ) )
		{
			FiberCtrl.Pool.Run( Director.AdProviderManager.ShowVideo( AdProviderManager.UFO_BOARD_LOCATION, rewardAmount => {} ) );
		}
	}
}
