/*
 * Animates one character in the main menu: random idle variants, a buy reaction and runs between
 * positions. Its logic fiber advances only through Step, and only while the skin is parented under
 * skinner.pivot. When the skin comes back under the pivot, the idle behaviour restarts.
 * ReattachSkin looks up the animation entries that the behaviours use. Move, StartIdleAnim and
 * OutfitChanged terminate the current behaviour before replacing it, while Buy pushes BuyLogic
 * onto the fiber.
 */
using UnityEngine;
using System.Collections;
using Fibers;
using System.Collections.Generic;

public class MainMenuCharacter : MonoBehaviour
{
	public GamePlayerSkinner skinner;
	public ParticleSystem changeOutfitParticleEffect;
	
	private Fiber logic;
	private AnimationDatabase.AnimationEntry idle;
	private AnimationDatabase.AnimationEntry run;
	private AnimationDatabase.AnimationEntry startSkating;
	private AnimationDatabase.AnimationEntry shiftBoard;
	private AnimationDatabase.AnimationEntry buyAnimation;
	private List<AnimationDatabase.AnimationEntry> otherIdles;
	private AnimationDatabase.AnimationEntry menuBackGround;
	private CharacterDefinition character;
	private Vector3 lastTarget;
	private Transform lastParent;
	private int isAlwaysAnimating;
	/// <summary>
	/// Stops Buy from stacking. It is cleared when the buy animation ends, or by Move,
	/// StartIdleAnim, OutfitChanged or the skin's return to the pivot.
	/// </summary>
	private bool isBuying;
	private AnimationDatabase.AnimationEntry lastAnim;
	
	public CharacterDefinition Character
	{
		get
		{
			return character;
		}
	}
	
	public void Initialize(CharacterDefinition character, bool isInFocus)
	{
		this.character = character;
		logic = new Fiber(FiberBucket.Manual);	
		logic.Start(IdleBehaviour(isInFocus));
		skinner.CreateSkin(character);
	}
	
	public void ReattachSkin()
	{
		// Clears any pivot offset left over from an earlier skin.
		skinner.pivot.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		skinner.CreateSkin(character);
		
		idle = skinner.skin.animationPlayer.GetAnimation("MainMenuIdle");
		run = skinner.skin.animationPlayer.GetAnimation("MainMenuRun");
		shiftBoard = skinner.skin.animationPlayer.GetAnimation("MainMenuShiftBoard");
		buyAnimation = skinner.skin.animationPlayer.GetAnimation("MainMenuBuy");
		startSkating = skinner.skin.animationPlayer.GetAnimation("MainMenuStart");
		
		// The forced updates apply the idle pose now instead of on a later frame.
		skinner.skin.animationPlayer.Play(idle, false, 0.0f, true);
		skinner.skin.animationPlayer.ForceUpdate();
		skinner.skin.ForceLateUpdate();
		
		skinner.skin.animationPlayer.AnimationComponent.cullingType = AnimationCullingType.AlwaysAnimate;

		otherIdles = new List<AnimationDatabase.AnimationEntry>();
		// Collects MainMenuIdle2, MainMenuIdle3 and so on, stopping at the first missing name. If
		// MainMenuIdle3 is missing, MainMenuIdle4 and later are never found.
		for(int j = 2; ; j++)
		{
			AnimationDatabase.AnimationEntry entry = skinner.skin.animationPlayer.GetAnimation("MainMenuIdle" + j);
			if(entry == null) break;
			otherIdles.Add(entry);
		}
		
		menuBackGround = skinner.skin.animationPlayer.GetAnimation("MenuBackGround");
		
		skinner.skin.Moved = HandlePlayerskinnerskinMoved;
		skinner.skin.DynamicShadow = false;
		
		// Remembered so that Step can notice when the skin is moved to another parent.
		lastParent = skinner.skin.transform.parent;
		
		skinner.skin.MenuStarted();
	}
	
	public void Repositioned()
	{
		lastTarget = transform.position;
	}
	
	private void HandlePlayerskinnerskinMoved (GamePlayerSkin skin, Vector3 velocity)
	{
		// Clamping the step to 0.05 seconds limits the jump after a long frame. Only x motion is
		// kept, so a velocity of (2, 1, 3) over 0.1 seconds moves 0.1 along x.
		float delta = Mathf.Min(0.05f, Time.deltaTime);
		velocity.y = velocity.z = 0;
		transform.position += velocity * delta;
	}
	
	public void UpdateBoard (BoardDefinition boardDefinition)
	{
		skinner.CreateBoard(boardDefinition);
		ReattachSkin();
	}
	
	public void Step()
	{
		if(logic != null)
		{
			// A return to the pivot ends any buy state and restarts idling out of focus.
			if(skinner.skin.transform.parent != lastParent)
			{
				lastParent = skinner.skin.transform.parent;
				
				if(lastParent == skinner.pivot)
				{
					isBuying = false;
					logic.Start(IdleBehaviour(false));
				}
			}
			
			// if the skin is in a different hierarchy, let it wander for a while.
			if(skinner.skin.transform.parent != skinner.pivot)
				return;
			
			logic.Step();
		}
	}
	
	public void Buy()
	{
		if(buyAnimation == null)
			return;
		
		if(isBuying) return;
		
		isBuying = true;
		
		logic.Push(BuyLogic());
	}
	
	private IEnumerator BuyLogic()
	{
		skinner.skin.animationPlayer.Play(buyAnimation, false, 0.0f, false);
		skinner.skin.animationPlayer.Play(idle, true);
		
		// Waits until the player has moved off the buy animation onto the idle requested after it.
		while(skinner.skin.animationPlayer.CurrentAnimation == buyAnimation)
			yield return null;		
		
		isBuying = false;
	}
	
	/// <summary>
	/// Stops the current behaviour and runs from source to target over duration. It turns toward a
	/// rotation built from source minus target, with y flattened and optionally turned 90 degrees,
	/// during the first 20% of the move. It switches to idle at 90%, and rotates back to identity
	/// over the final blendDuration fraction. With a duration of 2 and no 90 degree turn, it waits
	/// 1.2 seconds and then rotates back over 0.8 seconds.
	/// </summary>
	public IEnumerator Move(Vector3 source, Vector3 target, float duration, bool playShiftBoard, bool disableWhenFinished, bool rotate90Deg)
	{
		logic.Terminate();
		isBuying = false;

		gameObject.SetActive(true);

		lastTarget = target;
		
		skinner.skin.animationPlayer.Play(run);
		
		Vector3 lookAt = source - target;
		lookAt.y = 0.0f;
		Quaternion targetRotation = Quaternion.LookRotation(lookAt);
		float blendDuration;
		if(rotate90Deg)
		{
			targetRotation = targetRotation * Quaternion.Euler(0.0f, 90.0f, 0.0f);
			blendDuration = 0.2f;
		}
		else
		{
			blendDuration = 0.4f;
		}
		
		yield return FiberHelper.Compound
		(
			FiberAnimations.MoveTransform (transform, source, target, null, duration),
			FiberAnimations.RotateGlobalTransform (transform, transform.rotation, targetRotation, AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f), duration * 0.2f),
			FiberAnimations.TimedEvent(duration * 0.9f, () =>
			{
				if(shiftBoard != null && playShiftBoard)
					skinner.skin.animationPlayer.Play(shiftBoard);
				skinner.skin.animationPlayer.Play(idle, shiftBoard != null && playShiftBoard);
			}),
			FiberHelper.Combine(new IEnumerator[]
			{
				FiberHelper.Wait(duration * (1.0f - blendDuration)),
				FiberAnimations.RotateGlobalTransform(transform, targetRotation, Quaternion.identity, AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f), duration * blendDuration)
			})
		);
		
		if(disableWhenFinished)
			gameObject.SetActive(false);
			
		// Idling restarts in focus only when the shift board was requested.
		logic.Start(IdleBehaviour(playShiftBoard));
	}
	
	public void StartSkating()
	{
		// Snaps to the end of the last move before the start animation blends in over 0.3 seconds.
		transform.position = lastTarget;
		skinner.skin.animationPlayer.Play(startSkating, false, 0.3f, false);
	}
	
	public void PlayingStarted()
	{
		skinner.skin.GameStarted();
	}
	
	/// <summary>
	/// In focus, it first waits out the shift board clip. Out of focus, with a background animation
	/// present, it plays that animation and stays there. Otherwise it alternates a random idle
	/// variant with a wait of 90% of the idle clip length.
	/// </summary>
	private IEnumerator IdleBehaviour(bool isInFocus, bool waitForShiftBoard = true)
	{
		lastAnim = null;
		
		if(isInFocus && waitForShiftBoard)
		{
			if(shiftBoard != null)
				yield return FiberHelper.Wait(shiftBoard.clip.length);
		}
		
		if(menuBackGround != null && !isInFocus)
		{
			skinner.skin.animationPlayer.Play(menuBackGround);
			while(true)
				yield return null;
		}
		
		while(true)
		{
			yield return PlayRandomAnimation(lastAnim);
			
			if(idle.clip != null)
			{
				yield return FiberHelper.Wait(idle.clip.length*0.9f);
			}
		}
	}
	
	/// <summary>
	/// With no variants, it returns at once. With one variant, that variant plays even if it
	/// repeats. With more, it rerolls until the pick differs from notThisOne, stopping early on a
	/// null entry.
	/// </summary>
	private IEnumerator PlayRandomAnimation(AnimationDatabase.AnimationEntry notThisOne)
	{
		if(otherIdles.Count == 0)
			yield break;

		AnimationDatabase.AnimationEntry anim = null;
		if (otherIdles.Count == 1) {
			anim = otherIdles[0];
		} else {
			int minAnimPickRange = 0;
			do {
				anim = otherIdles[Random.Range(minAnimPickRange, otherIdles.Count)];
				
				if(anim == null) break;
				
			} while(anim == notThisOne);
		}
		
		
		if(anim == null)
			yield break;
		
		lastAnim = anim;
		
		skinner.skin.animationPlayer.Play(anim);
		skinner.skin.animationPlayer.Play(idle, true);
		
		while(skinner.skin.animationPlayer.CurrentAnimation == anim)
			yield return null;
	}
	
	public bool IsInFocus
	{
		get;
		set;
	}
	
	/// <summary>
	/// Nothing restarts logic afterwards until Move, OutfitChanged or a parent change in Step.
	/// </summary>
	public void StartIdleAnim ()
	{
		logic.Terminate();
		isBuying = false;
		
		skinner.skin.animationPlayer.Play(idle, false, 0.2f);
	}
	
	public void OutfitChanged ()
	{
		logic.Terminate();
		isBuying = false;
		// Restarts idling in focus but skips the shift board wait.
		logic.Push(IdleBehaviour(true, false));
	}
}
