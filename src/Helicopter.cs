/*
 * Drives a helicopter that hovers at a fixed screen spot, swoops in while the player stumbles and
 * lowers a claw on a rope when the player dies. Initialize must run first: it creates both
 * manually stepped fibers and the claw. Update steps logic. Logic steps moveFiber and then calls
 * UpdatePosition every frame. The move coroutines therefore only animate viewportPosition, zOffset
 * and lightxOffset, and UpdatePosition turns those into a world pose. A game state other than
 * Playing, GameOver or FallingDown calls Reset, and GameStarted starts Logic again.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class Helicopter : MonoBehaviour
{
	public Transform rotor;
	public Transform projectorPivot;
	public Transform lightPivot;
	public GameObject clawPrefab;
	public Transform clawSpawnPoint;
	public Rope rope;
	public AnimationCurve revealCurve;

	/// <summary>
	/// Rotor angle in degrees. It grows by 800 per second and is never wrapped.
	/// </summary>
	private float rotation;
	private Game game;
	private Fiber logic;
	/// <summary>
	/// Camera viewport coordinates, where 0 to 1 spans the screen. Values outside that range place
	/// the helicopter off screen.
	/// </summary>
	private Vector2 viewportPosition;
	/// <summary>
	/// Inverse of the light pivot's starting local rotation. Multiplying a LookRotation by it lets
	/// projectorPivot be rotated so that the light pivot faces the target.
	/// </summary>
	private Quaternion fromLightToProjector;
	private Fiber moveFiber;
	/// <summary>
	/// How far behind the player, along negative x, the spotlight aims while the player is alive.
	/// It rests at 3 and is animated to 0 during an attack.
	/// </summary>
	private float lightxOffset;
	private Claw claw;
	private float zOffset;
	private AudioSource rotorSound;
	private bool fadeRotorSound;
	private bool chopperAllowed = false;

	private static AnimationCurve EaseInOutCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
	/// <summary>
	/// Rest spot, above and to the left of the visible screen.
	/// </summary>
	private static Vector2 normalPosition = new Vector2(-0.75f, 1.2f);
	/// <summary>
	/// Attack spot, inside the upper left of the screen.
	/// </summary>
	private static Vector2 agressivePosition = new Vector2(0.05f, 0.8f);
	
	public bool ChopperAllowed
	{
		get
		{
			return chopperAllowed;
		}
		set
		{
			// Skipping unchanged values avoids toggling the light pivot again.
			if(chopperAllowed == value) return;
			chopperAllowed = value;
			lightPivot.gameObject.SetActive(chopperAllowed);
		}
	}
	
	void Update ()
	{
		rotor.localRotation = Quaternion.Euler(0.0f, 0.0f, rotation);
		rotation += Time.deltaTime * 800.0f;
		
		if(logic != null)
		{
			logic.Step();
		}
	}
	
	void OnDestroy ()
	{
		if(claw != null)
			Destroy(claw.gameObject);
	}
	
	public void Initialize(Game game)
	{
		this.game = game;
		game.CurrentStateChanged += HandleGameCurrentStateChanged;
		
		rotation = 0.0f;
		// logic is stepped from Update, and moveFiber only from inside Logic, so a sequence on
		// moveFiber stops advancing whenever Logic is not running.
		logic = new Fiber(FiberBucket.Manual);
		
		moveFiber = new Fiber(FiberBucket.Manual);
		fromLightToProjector = Quaternion.Inverse(lightPivot.localRotation);
		// The claw is a separate scene object, which is why OnDestroy destroys it explicitly.
		claw = ((GameObject)GameObject.Instantiate(clawPrefab)).GetComponent<Claw>();
		claw.gameObject.SetActive(false);
		
		zOffset = 0.0f;
	}
	
	public void Reset()
	{
		claw.gameObject.SetActive(false);
		logic.Terminate();
		rope.gameObject.SetActive(false);
		StopRotorSound();
		projectorPivot.gameObject.SetActive(false);
		fadeRotorSound = false;
		
		// The setter reactivates the light pivot only if chopper use had been turned off.
		ChopperAllowed = true;
	}
	
	public void GameStarted (Game game)
	{
		logic.Start(Logic());
	}
	
	private void HandleGameCurrentStateChanged (Game game)
	{
		// The helicopter keeps its current sequence in these three states. Any other state clears
		// it.
		if(game.CurrentState == Game.State.Playing) return;
		if(game.CurrentState == Game.State.GameOver) return;
		if(game.CurrentState == Game.State.FallingDown) return;
		
		Reset();
	}
	
	private IEnumerator Logic ()
	{
		viewportPosition = normalPosition;
		bool isDead = false;
		lightxOffset = 3.0f; 
		
		// The exit action removes the stumble handler and terminates moveFiber, so a restarted
		// Logic does not leave an old handler or move sequence behind.
		yield return new Fiber.OnExit(()=>
		{
			game.Player.OnStumble -= HandleGamePlayerOnStumble;
			moveFiber.Terminate();
		});
		
		game.Player.OnStumble += HandleGamePlayerOnStumble;
		
		while(true)
		{
			// The isDead latch starts PlayerDead only once per run of Logic, even though IsDead
			// stays true for many frames.
			if(!isDead && game.Player.IsDead)
			{
				isDead = true;
				moveFiber.Start(PlayerDead());
			}
			
			moveFiber.Step();
			
			UpdatePosition();
			yield return null;
		}
	}
	
	private IEnumerator Tutorial ()
	{
		while(game.Director.UserSettings.TutorialActive)
		{
			UpdatePosition();
			yield return null;
		}
	}
	
	/// <summary>
	/// Stumbles are ignored during the tutorial, for a dead player or when the chopper is not
	/// allowed. Otherwise Move runs until the player stops stumbling or the chopper is disallowed.
	/// </summary>
	private void HandleGamePlayerOnStumble (GamePlayer player)
	{
		if(game.Director.UserSettings.TutorialActive)
			return;

		if(player.IsDead)
			return;
		
		if(!ChopperAllowed)
			return;
		
		game.Director.Sounds.heliEnter.Play();
			
		moveFiber.Start(Move(()=>{return game.Player.IsStumbling && ChopperAllowed;}));
	}
	
	private void UpdatePosition ()
	{
		// The player's viewport z is the player's depth from the camera. Reusing it keeps the
		// helicopter at the player's distance at the chosen screen spot.
		Vector3 playerViewportPoint = game.gameCamera.camera.WorldToViewportPoint(game.Player.transform.position);
		Vector3 worldPosition = game.gameCamera.camera.ViewportToWorldPoint(new Vector3(viewportPosition.x, viewportPosition.y, playerViewportPoint.z));
		
		// A bob of ±0.25 units with a period of about 2.5 seconds, plus the animated depth offset.
		transform.position = worldPosition + new Vector3(0, Mathf.Sin(Time.time*2.5f)*0.25f, zOffset);
		
		Vector3 lookTarget;
		Vector3 lightTarget;
		
		// A dead player gets the look and the light. Otherwise the helicopter looks one unit above
		// the camera, and the light aims at the camera position shifted to lightxOffset behind the
		// player.
		if(game.Player.IsDead)
		{
			lookTarget = game.Player.transform.TransformPoint(new Vector3(0.3f, 0.7f, 0.0f));
			lightTarget = game.Player.transform.position;
		}
		else
		{
			lookTarget = game.gameCamera.transform.TransformPoint(new Vector3(0.0f, 1.0f, 0.0f));
			lightTarget = game.gameCamera.transform.position;
			lightTarget.x = game.Player.transform.position.x - lightxOffset;
		}
		 
		// Slerping by 5 × deltaTime smooths the turn. At 60 fps it covers about 8% of the
		// remaining angle per frame.
		transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookTarget - transform.position), 5.0f * Time.deltaTime);
		
		Vector3 lightDirection = lightTarget - lightPivot.transform.position;

		projectorPivot.rotation = Quaternion.Slerp(projectorPivot.rotation, Quaternion.LookRotation(lightDirection) * fromLightToProjector, 2.0f * Time.deltaTime);

		// Once initialized, the rope ends follow the spawn point and the claw anchor.
		if(rope.IsInitialized)
		{
			rope.Start = clawSpawnPoint.position;
			rope.End = claw.anchor.position;
		}
	}
	
	private delegate bool MoveHandler();
		
	/// <summary>
	/// Shows the projector, and registers its hiding as the exit action. It then flies in over 0.6
	/// seconds, waits while move() holds and flies out over 0.9 seconds.
	/// </summary>
	private IEnumerator Move(MoveHandler move)
	{
		projectorPivot.gameObject.SetActive(true);
		yield return new Fiber.OnExit(()=>{projectorPivot.gameObject.SetActive(false);});
		
		StartRotorSound();
		
		yield return AnimateViewportPosition(agressivePosition, 1.13f, 0.0f, 0.6f, EaseInOutCurve);
		
		while(move())
		{
			yield return null;
		}
		
		game.Director.Sounds.heliExit.Play();
		
		// zOffset stays at 1.13 on the way out, and the light offset returns to 3.
		yield return AnimateViewportPosition(normalPosition, 1.13f, 3.0f, 0.9f, EaseInOutCurve);

		StopRotorSound();
	}
	
	/// <summary>
	/// Starts from the current values, so it blends smoothly from wherever an earlier animation
	/// stopped. The loop runs one frame past duration, with progress clamped to 1, so the final
	/// values land exactly on the targets. For example, with a duration of 0.6 and timer at 0.3,
	/// the ease curve gives 0.5, which is halfway.
	/// </summary>
	private IEnumerator AnimateViewportPosition(Vector2 dest, float zOffsetDest, float lightxOffsetTarget, float duration, AnimationCurve curve)
	{
		Vector2 source = viewportPosition;
		float timer = 0.0f;
		
		float zOffsetSource = zOffset;
		float lightXOffsetSource = lightxOffset;
		
		while(true)
		{
			float progress = curve.Evaluate(Mathf.Clamp01(timer/duration));
			viewportPosition = Vector2.Lerp(source, dest, progress);
			zOffset = Mathf.Lerp(zOffsetSource, zOffsetDest, progress);
			lightxOffset = Mathf.Lerp(lightXOffsetSource, lightxOffsetTarget, progress);

			if(timer > duration)
				break;
			
			timer += Time.deltaTime;
			yield return null;
		}
	}

	/// <summary>
	/// Plays the catch sound, flies to the top centre (or waits the same 0.6 seconds if the chopper
	/// is not allowed), waits for the player to land, then extends the claw over 0.5 seconds. After
	/// that it loops indefinitely.
	/// </summary>
	private IEnumerator PlayerDead()
	{
		game.Director.Sounds.heliCatch.Play();
		projectorPivot.gameObject.SetActive(true);
		
		if(ChopperAllowed)
			yield return AnimateViewportPosition(new Vector2(0.5f, 0.85f), 1.3f, 0.0f, 0.6f, EaseInOutCurve);
		else
			yield return FiberHelper.Wait(0.6f);
		
		yield return WaitForGrounded();
		
		yield return AnimateClaw(0.5f);
		
		while(true)
		{
			// After FadeRotorSound is called, the volume eases toward 0.2 by 2 × deltaTime per
			// frame.
			if(rotorSound != null && fadeRotorSound)
			{
				rotorSound.volume = Mathf.Lerp(rotorSound.volume, 0.2f, 2.0f * Time.deltaTime);
			}
			
			if(!game.Player.IsDead)
			{
				yield return PlayerRespawned();	
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Hides the claw and rope and flies back to the rest spot with zOffset 0. It then resets and
	/// starts Logic again through ResetFromFallingDown.
	/// </summary>
	private IEnumerator PlayerRespawned()
	{
		game.Director.Sounds.heliExit.Play();
		claw.Puff(game);
		
		claw.gameObject.SetActive(false);
		rope.gameObject.SetActive(false);
		
		yield return AnimateViewportPosition(normalPosition, 0.0f, 3.0f, 0.9f, EaseInOutCurve);
		
		ResetFromFallingDown();
	}
	
	public void ResetFromFallingDown ()
	{
		StopRotorSound();
		Reset();
		
		GameStarted(game);
	}
	
	private IEnumerator WaitForGrounded()
	{
		while(!game.Player.IsGrounded())
			yield return null;
	}
	
	/// <summary>
	/// Activates the claw and rope and initializes the rope from the spawn point to the player.
	/// Each frame it moves the claw toward the player's skin root, at the player's own height. The
	/// loop runs one frame past duration so progress reaches 1.
	/// </summary>
	private IEnumerator AnimateClaw(float duration)
	{
		claw.gameObject.SetActive(true);
		rope.gameObject.SetActive(true);
		
		rope.Initialize(clawSpawnPoint.position, game.Player.transform.position);
		
		float timer = 0;
	   
		while(true)
		{
			float progress = Mathf.Clamp01(timer/duration);
			claw.Start = clawSpawnPoint.position;
			
			Vector3 endPosition = game.Player.skinner.skin.rootTransform.position;
			endPosition.y = game.Player.transform.position.y;
			
			claw.End = endPosition;
			// The start rotation is the spawn rotation tilted by -90 degrees about x. The end
			// rotation keeps only the yaw of that start rotation.
			claw.StartRotation = clawSpawnPoint.rotation * Quaternion.Euler(-90.0f, 0.0f, 0.0f);
			Vector3 euler = claw.StartRotation.eulerAngles;
			euler.x = euler.z = 0.0f;
			claw.EndRotation = Quaternion.Euler(euler);
			claw.Progress = progress;
			
			// Re-laying every point in a straight line each frame keeps the rope straight while
			// the claw descends.
			rope.SetStartAndEnd(clawSpawnPoint.position, claw.anchor.position);
			rope.End = claw.anchor.position;
			rope.Start = clawSpawnPoint.position;
			
			if(timer > duration)
			   break;
	   
			timer += Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Starts a sound only when none is held, so repeated Move runs do not stack rotor sounds.
	/// </summary>
	private void StartRotorSound()
	{
		if(rotorSound == null)
		{
			rotorSound = game.Director.Sounds.heliRotor.Play();
		}
	}
	
	/// <summary>
	/// Destroys the sound's object and clears the field, so the next start creates a fresh one.
	/// </summary>
	private void StopRotorSound()
	{
		if(rotorSound != null)
		{
			rotorSound.Stop();
			GameObject.Destroy(rotorSound.gameObject);
			rotorSound = null;
		}
	}
	
	/// <summary>
	/// Passes the movement and the spotlight sequences to FiberHelper.Compound.
	/// </summary>
	public IEnumerator RevealAnimation (Vector3 start, Vector3 end, float duration)
	{
		game.Director.Sounds.heliStart.Play();
		
		yield return FiberHelper.Compound(new IEnumerator[]
		{
			RevealMovement(start, end, duration),
			RevealSpotLight(duration)
		});
	}
	
	/// <summary>
	/// Moves along revealCurve from start to end with the same bob as in play, and turns toward the
	/// location focus.
	/// </summary>
	private IEnumerator RevealMovement (Vector3 start, Vector3 end, float duration)
	{
		game.Director.Sounds.heliEscape.Play();
		
		float timer = 0.0f;
		
		while(true)
		{
			float progress = revealCurve.Evaluate(Mathf.Clamp01(timer/duration));
			
			transform.position = Vector3.Lerp(start, end, progress) + new Vector3(0, Mathf.Sin(Time.time*2.5f)*0.25f, 0.0f);
			
			// rotation
			Vector3 lookAtPosition = game.StartEnvironment.locationFocus.transform.position;
			transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookAtPosition - transform.position), 5.0f * Time.deltaTime);

			if(timer > duration)
				break;
			
			timer += Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Waits for 40% of the duration, then aims the spotlight for the remaining 60%. With a
	/// duration of 5, that is a 2 second wait and 3 seconds of aiming.
	/// </summary>
	private IEnumerator RevealSpotLight (float duration)
	{
		// wait
		yield return FiberHelper.Wait(duration*0.4f);
		
		float timer = duration*0.6f;
		
		while(timer > 0)
		{
			// spot light
			Vector3 lightAt = game.StartEnvironment.locationFocus.transform.position;
			Vector3 lightLightingPointInLightingSpace = lightAt - lightPivot.transform.position;
			
			projectorPivot.rotation = Quaternion.Slerp(projectorPivot.rotation, Quaternion.LookRotation(lightLightingPointInLightingSpace) * fromLightToProjector, 2.0f * Time.deltaTime);
			
			timer -= Time.deltaTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Only sets a flag. PlayerDead's loop applies the fade, and Reset clears the flag.
	/// </summary>
	public void FadeRotorSound ()
	{
		fadeRotorSound = true;
	}
}
