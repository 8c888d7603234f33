/*
 * Keeps the score, coin, distance, grind and death state of one run and turns gameplay reports
 * into points. Callers feed it through GiveStreak, GiveGrind, NotifyPowerupPickedUp and the
 * distance updaters. Update must run each frame so that a pending grind bonus is timed out and
 * paid. Every award passes through ScoreMultiplier inside the three Give*Score methods, and events
 * announce finished streaks, finished grind bonuses and grind-bonus state changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameSession
{
	/// <summary>
	/// SuperSkate has to exist before Reset runs, because Reset calls SuperSkate.Reset.
	/// </summary>
	public GameSession()
	{
		this.SuperSkate = new GameSessionSuperSkate();
		this.Reset();
	}

	public event GameSession.GrindBonusCompleteHandler GrindBonusCompleted;

	public event GameSession.GameSessionHandler GrindBonusActiveChanged;

	public event GameSession.StreakCompleteHandler StreakCompleted;

	public float CameraDistance { get; set; }

	public float SkateDistance { get; set; }

	public float Score { get; set; }

	public float StreakScore { get; private set; }

	public float GrindScore { get; private set; }

	public int Coins { get; set; }

	public int StreakCoins { get; set; }

	public int RunId { get; set; }

	public float CurrentGrindBonus { get; set; }

	public GameSessionSuperSkate SuperSkate { get; set; }

	public int ScoreMultiplier { get; set; }

	public float TimePlayed { get; set; }

	public GameSession.GameDeathType DeathType { get; private set; }

	public Vector2 DeathPosition { get; private set; }

	public int FinalScoreAfterGameOverView { get; set; }

	public int ContinuesUsed { get; set; }

	/// <summary>
	/// Setting true restarts the grind window even when the bonus is already active, so each new
	/// grind delays the payout. The change event fires only on a real transition.
	/// </summary>
	public bool GrindBonusActive
	{
		get
		{
			return this.grindBonusActive;
		}
		set
		{
			if (value)
			{
				this.grindBonusTimer = 0f;
			}
			if (this.grindBonusActive == value)
			{
				return;
			}
			this.grindBonusActive = value;
			if (this.GrindBonusActiveChanged != null)
			{
				this.GrindBonusActiveChanged(this);
			}
		}
	}

	/// <summary>
	/// Only the first cause of death is kept; later calls are ignored until ResetDeathType or Reset
	/// sets DeathType back to None.
	/// </summary>
	public void TrySetDeathType(GameSession.GameDeathType deathType, Vector3 gamePlayerPosition)
	{
		if (this.DeathType == GameSession.GameDeathType.None)
		{
			this.DeathType = deathType;
			this.DeathPosition = new Vector2(gamePlayerPosition.x, gamePlayerPosition.y);
		}
	}

	public void ResetDeathType()
	{
		this.DeathType = GameSession.GameDeathType.None;
		this.DeathPosition = Vector2.zero;
	}

	public float TimeScaleDistance
	{
		get
		{
			return this.SkateDistance - this.TimeScaleReferenceDistance;
		}
	}

	public float TimeScaleReferenceDistance { get; set; }

	public Dictionary<PowerupType, int> PowerupsPickedUp { get; private set; }

	public int StreakScoreMultiplier { get; set; }

	public float TimeScale { get; set; }

	public int CoinStreaksMissed { get; set; }

	/// <summary>
	/// Subscribed handlers and the SuperSkate word survive this; only the super-skate activation
	/// counter is cleared.
	/// </summary>
	public void Reset()
	{
		this.DeathType = GameSession.GameDeathType.None;
		this.Score = 0f;
		this.Coins = 0;
		this.StreakCoins = 0;
		this.StreakScore = 0f;
		this.GrindScore = 0f;
		this.grindBonusTimer = 0f;
		this.grindBonusActive = false;
		this.ScoreMultiplier = 1;
		this.TimePlayed = 0f;
		this.TimeScale = 1f;
		this.PowerupsPickedUp = new Dictionary<PowerupType, int>();
		this.CameraDistance = 0f;
		this.SkateDistance = 0f;
		this.CurrentGrindBonus = 0f;
		this.StreakScoreMultiplier = 1;
		this.SuperSkate.Reset();
		this.TimeScaleReferenceDistance = 0f;
		this.FinalScoreAfterGameOverView = 0;
		this.CoinStreaksMissed = 0;
	}

	public void Update(GameSettings settings)
	{
		this.UpdateGrindScore(settings);
		this.TimePlayed += Time.deltaTime;
	}

	public void UpdateCameraDistance(float amount)
	{
		this.CameraDistance += amount;
	}

	public void UpdateSkateDistance(float amount)
	{
		this.SkateDistance += amount;
	}

	public void GiveStreak(int count, bool isCoinStreak)
	{
		if (!isCoinStreak)
		{
			// One point per started 5.2 items, scaled by StreakScoreMultiplier: a streak of 12
			// gives ceil(2.31) = 3, and with multiplier 2 it gives 6.
			int streakPoints = Mathf.CeilToInt(count / 5.2f) * this.StreakScoreMultiplier;
			this.GiveStreakScore(streakPoints);
			this.GiveScore(streakPoints);
			if (this.StreakCompleted != null)
			{
				// The event receives the points after ScoreMultiplier, matching what GiveScore
				// added to Score.
				this.StreakCompleted(this, streakPoints * this.ScoreMultiplier, false);
			}
		}
		else
		{
			// Coin streaks add only to StreakCoins, and the event reports the raw count.
			this.StreakCoins += count;
			if (this.StreakCompleted != null)
			{
				this.StreakCompleted(this, count, true);
			}
		}
	}

	public void GiveGrind(float amount, float grindBonusPctPerSecond)
	{
		// Longer bonus duration raises the rate: amount 10 after 2 seconds with 0.1 per second
		// adds 10 * (1 + 0.2) = 12.
		this.CurrentGrindBonus += amount * (1f + this.grindBonusDuration * grindBonusPctPerSecond);
		this.GrindBonusActive = true;
	}

	/// <summary>
	/// Pays out once the timer, restarted by every GiveGrind, reaches
	/// settings.GrindBonusTimeWindow. The float bonus is rounded up, so 12.3 becomes 13 points,
	/// which are added to GrindScore and Score through ScoreMultiplier.
	/// </summary>
	private void UpdateGrindScore(GameSettings settings)
	{
		if (!this.grindBonusActive)
		{
			return;
		}
		if (this.grindBonusTimer >= settings.GrindBonusTimeWindow)
		{
			// Clearing the flag first raises GrindBonusActiveChanged before GrindBonusCompleted
			// fires.
			this.GrindBonusActive = false;
			int grindPoints = Mathf.CeilToInt(this.CurrentGrindBonus);
			this.GiveGrindScore(grindPoints);
			this.GiveScore(grindPoints);
			this.CurrentGrindBonus = 0f;
			this.grindBonusDuration = 0f;
			if (this.GrindBonusCompleted != null)
			{
				this.GrindBonusCompleted(this, grindPoints);
			}
		}
		else
		{
			this.grindBonusTimer += Time.deltaTime;
		}
		// This also runs on the payout frame, so the next bonus starts with this frame's deltaTime
		// already counted.
		this.grindBonusDuration += Time.deltaTime;
	}

	public void GiveScore(int score)
	{
		this.Score += score * this.ScoreMultiplier;
	}

	public void GiveStreakScore(int streakScore)
	{
		this.StreakScore += streakScore * this.ScoreMultiplier;
	}

	public void GiveGrindScore(int grindScore)
	{
		this.GrindScore += grindScore * this.ScoreMultiplier;
	}

	/// <summary>
	/// Adds one percent per rank and rounds up: a score of 1000 at rank 15 becomes 1150.
	/// </summary>
	public void ApplyRank(int rank)
	{
		this.Score *= 1f + rank * 0.01f;
		this.Score = Mathf.CeilToInt(this.Score);
	}

	public int ScoreDisplayValue
	{
		get
		{
			return Mathf.CeilToInt(this.Score);
		}
	}

	/// <summary>
	/// Skate units are doubled into meters and rounded up, so 12.3 units show as 25.
	/// </summary>
	public int SkateDistanceDisplayValue
	{
		get
		{
			return Mathf.CeilToInt(this.SkateToMeters(this.SkateDistance));
		}
	}

	public string SkateDistanceDisplay
	{
		get
		{
			return string.Format("{0}m", Language.FormatNumber(this.SkateDistanceDisplayValue));
		}
	}

	public float SkateToMeters(float skateUnits)
	{
		return skateUnits * 2f;
	}

	public void NotifyPowerupPickedUp(PowerupType powerup, Game game)
	{
		if (!this.PowerupsPickedUp.ContainsKey(powerup))
		{
			this.PowerupsPickedUp.Add(powerup, 0);
		}
		this.PowerupsPickedUp[powerup]++;
		// Sends a one-bit mask for this powerup type; for example, enum value 3 gives 8.
		game.Director.GameEventManager.FireEvent(GameEventType.PickupAllPowerups, 1 << (int)powerup, true);
		game.Director.GameEventManager.FireEvent(GameEventType.PickupAnyPowerup);
	}

	private float grindBonusTimer;

	/// <summary>
	/// Grows each GiveGrind; it is cleared only on payout.
	/// </summary>
	private float grindBonusDuration;

	private bool grindBonusActive;

	public enum GameDeathType
	{
		None,
		Stumble,
		Falling,
		Spycam,
		Drone,
		Missile
	}

	public delegate void GameSessionHandler(GameSession session);

	public delegate void GrindBonusCompleteHandler(GameSession session, int grindScore);

	public delegate void StreakCompleteHandler(GameSession session, int bonusPoints, bool isCoinStreak);
}
