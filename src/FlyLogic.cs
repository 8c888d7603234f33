/*
 * Drives a forced flight: Begin disables controls, marks the player as flying, starts effects and
 * turns off Player–GamePlayCollision collisions, then FlyTowards must be called every frame to set
 * the player's height, and End restores controls, effects and collisions. FlyTowards eases
 * vertically towards a target over one second and adds an extra height that climbs while an
 * obstacle lies ahead or the player is stuck in x, and sinks otherwise. IsAboveGround lets a
 * caller wait for solid ground below before ending the flight.
 */
using UnityEngine;


public class FlyLogic
{
	private Game game;
	private GamePlayer gamePlayer;

	/// <summary>
	/// Filled in Begin to exclude the Player, GamePlayPickup and GamePlayTrigger layers, so both
	/// linecasts only react to other geometry.
	/// </summary>
	private int layerMask;

	private ParticleSystem exaust;

	/// <summary>
	/// Counts down to a second shockwave; it fires once, about 0.1 s before the flight duration
	/// passed to Begin runs out.
	/// </summary>
	private float shockwaveTimer;
	
	private Vector3 sourcePosition;     
	/// <summary>
	/// Seconds since Begin, clamped to 1, used as the lerp factor from sourcePosition to the
	/// target.
	/// </summary>
	private float targetProgress;
	
	// when flying over the ground it stays up a bit longer
	// overrides the height when it starts lerping
	private float height;
	private float smoothHeight;
	/// <summary>
	/// lastXPosition and noMovementTime detect frames where the player's x barely changes.
	/// </summary>
	private float lastXPosition;
	private float noMovementTime;

	public FlyLogic(Game game, GamePlayer gamePlayer)
	{
		this.game = game;
		this.gamePlayer = gamePlayer;
	}

	public void Begin(Vector3 startPosition, float duration, bool spawnExaustParticles = true, bool startCameraShake = true)
	{
		game.Player.ResetStumble();
		
		targetProgress = 0.0f;			
		sourcePosition = startPosition;		
			        
		game.ControlsEnabled = false;
		gamePlayer.StandingStillDisabled = true;
		gamePlayer.IsFlying = true;

		height = 0.0f;

		gamePlayer.AdditionalMovement = 4;

		smoothHeight = 0.0f;
		
		layerMask = ~(
						(1<<LayerMask.NameToLayer("Player")) |
						(1 << LayerMask.NameToLayer("GamePlayPickup"))|
						(1 << LayerMask.NameToLayer("GamePlayTrigger"))
						);

		exaust = spawnExaustParticles ? game.Director.ParticleEffects.rocketExaust.Play(gamePlayer.transform.position, false) : null;
		if(exaust != null)
			exaust.enableEmission = true;
		
		lastXPosition = gamePlayer.transform.position.x;
		noMovementTime = 0.0f;

		ParticleSystem particle =  game.Director.ParticleEffects.shockwave.Play(gamePlayer.transform.position, true);

		if (particle != null) 
		{
			particle.transform.parent = gamePlayer.transform;
		} 

		// With a duration of 5, the second shockwave plays after about 4.9 seconds of FlyTowards
		// calls.
		shockwaveTimer = duration - 0.1f;

		if (InGameView.isJetShock == true)
		{
			game.gameCamera.StartShake(float.MaxValue, 0.03f);
		}

		// Lets the player pass through GamePlayCollision during flight; End must run to switch
		// collisions back on.
		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("GamePlayCollision"), true);
	}

	public void End()
	{
		game.ControlsEnabled = true;
		gamePlayer.StandingStillDisabled = false;
		gamePlayer.IsFlying = false;
		gamePlayer.AdditionalMovement = 0;

		if(exaust != null)
		{
			exaust.enableEmission = false;
			game.Director.ParticleEffects.rocketExaust.Despawn(exaust, 1.0f);
		}
		
		game.gameCamera.StopShake();

		Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Player"), LayerMask.NameToLayer("GamePlayCollision"), false);
	}

	public void FlyTowards(Vector3 target)
	{
		Vector3 toPos = gamePlayer.transform.position;

		// interpolate the height for smooth transitions
		smoothHeight = Mathf.Lerp(smoothHeight, height, Time.deltaTime * 10);

		// It grows by real seconds, so the lerp reaches the target after one second whatever the
		// frame rate.
		targetProgress += Time.deltaTime;

		if (targetProgress > 1.0f)
		{
			targetProgress = 1.0f;
		}

		target = Vector3.Lerp(sourcePosition, target, targetProgress);
		target.y += smoothHeight;

		// Only the y of the interpolated target is applied; x and z stay where the player already
		// is.
		toPos.y = target.y;
		
		gamePlayer.SetPosition(toPos);			
		gamePlayer.ResetMovement();

		// update logic to stay airborne for a while
		Vector3 fromRay = toPos + new Vector3(-0.5f, 0.0f, 0.0f);
		Vector3 toRay = fromRay + new Vector3(4, 0.0f, 0.0f);

		Debug.DrawLine (fromRay, toRay);

		// A 4-unit horizontal ray from just behind the player: on a hit, height rises 3 per
		// second, otherwise it sinks 1 per second down to 0, so 0.5 s of obstacle gives 1.5 extra
		// height that takes 1.5 s to lose.
		if (Physics.Linecast (fromRay, toRay, layerMask)) {
			height += 3.0f * Time.deltaTime;
		} else {
			height -= 1.0f * Time.deltaTime;

			if (height < 0.0f)
			{
				height = 0;
			}
		}
		
		if(exaust != null)
			exaust.transform.position = gamePlayer.transform.position;

		// we are investigateing wether to player is running on the spot or not
		// if above off screen it should stays above the screen
		float xDelta = Mathf.Abs(lastXPosition - toPos.x);
		// If x moves less than 0.01 per frame for over 0.5 s, height also climbs 2 per second
		// until movement resumes.
		if (xDelta < 0.01f)
		{
			noMovementTime += Time.deltaTime;

			if (noMovementTime > 0.5f)
			{
				height += Time.deltaTime * 2;
			}
		}
		else
		{
			noMovementTime = 0;
		}

		lastXPosition = toPos.x;

		UpdateShockWave();
	}
	
	/// <summary>
	/// True when anything on the masked layers lies within 15 units straight below a point 0.25
	/// ahead of the player.
	/// </summary>
	public bool IsAboveGround()
	{
		Vector3 toPos = gamePlayer.transform.position;

		// cpmpare with landing
		Vector3 fromRay = toPos + new Vector3(0.25f, 0.0f, 0.0f);
		Vector3 toRay = toPos + new Vector3(0.25f, -15, 0.0f);

		Debug.DrawLine (fromRay, toRay);

		RaycastHit rayHit;
		if (Physics.Linecast (fromRay, toRay, out rayHit, layerMask)) 
		{
			return true;
		}
		
		return false;
	}

	private void UpdateShockWave()
	{
		// The > 0 guard makes the shockwave fire only on the frame the timer crosses zero, not on
		// later frames.
		if (shockwaveTimer > 0.0f)
		{
			shockwaveTimer -= Time.deltaTime;
			
			if (shockwaveTimer < 0.0f)
			{
				ParticleSystem particle = game.Director.ParticleEffects.shockwave.Play(gamePlayer.transform.position, true);
				
				if (particle != null) 
				{
					particle.transform.parent = gamePlayer.transform;
				}
			}
		}
	}
}
