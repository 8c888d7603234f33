/*
 * Frame-stepped coroutine animations for transforms, UI colours, cameras and a screen fade,
 * written as IEnumerators for the Fibers library. Most share one loop: a timer advanced by
 * DeltaRealTime gives progress clamped to 0..1, an optional AnimationCurve reshapes it, and the
 * target is written. The loop exits only after the timer passes the duration, so the last write
 * uses progress 1. Composite helpers read their start values once and pass the single-property
 * animations to FiberHelper.Compound. MaxDeltaTime is shared static state that caps every step
 * taken through DeltaRealTime.
 */
using System;
using System.Collections;
using UnityEngine;
using Fibers;

public static class FiberAnimations
{
	/// <summary>
	/// With no curve the progress passes through unchanged, giving linear motion; with a curve the
	/// result is whatever the curve yields, which may lie outside 0..1.
	/// </summary>
	private static float Interpolate(float value, AnimationCurve curve)
	{
		if (curve == null)
		{
			return value;
		}
		else
		{
			return curve.Evaluate(value);
		}
	}
	
	/// <summary>
	/// Unclamped per-component blend, unlike Vector3.Lerp, so curve values past 0..1 overshoot the
	/// endpoints; e.g. s=0, d=10, t=1.2 gives 12.
	/// </summary>
	public static Vector3 Lerp(Vector3 s, Vector3 d, float t)
	{
		return new Vector3(
			s.x + (d.x - s.x) * t,
			s.y + (d.y - s.y) * t,
			s.z + (d.z - s.z) * t);
	}

	/// <summary>
	/// Public and static, so changing it alters the step size of every running animation at once.
	/// </summary>
	public static float MaxDeltaTime = 0.1f;
		
	/// <summary>
	/// Time.deltaTime capped at MaxDeltaTime: a 0.5 s frame hitch still advances timers by only 0.1
	/// s, so a stall slows an animation instead of skipping most of it.
	/// </summary>
	public static float DeltaRealTime
	{
		get
		{
			return Mathf.Min(MaxDeltaTime, Time.deltaTime);
		}
	}
	
	/// <summary>
	/// Ends quietly once the transform is destroyed. Trace with duration 0.15 and 0.1 s frames:
	/// timers 0, 0.1 and 0.2 write progress 0, 0.67 and 1, and the loop exits after the third
	/// write.
	/// </summary>
	public static IEnumerator ScaleTransform(this Transform transform, Vector3 sourceScale, Vector3 destScale, AnimationCurve curve, float duration)
	{
		float timer = 0;
		
		while(true)
		{
			if (transform == null)
			{
				yield break;
			}
			
			float progress = Mathf.Clamp01(timer / duration);
			
			transform.localScale = Lerp(sourceScale, destScale, Interpolate(progress, curve));
			
			// The check follows the write so that the frame that passes the duration still lands
			// exactly on the end value.
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator ColorTextureQuad(TextureQuad quad, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			quad.color = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator ColorUILabel(UILabel label, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			label.color = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator EffectColorUILabel(UILabel label, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			label.effectColor = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator StrokeColorUILabel(UILabel label, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			label.strokeColor = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator GradientColorUILabel(UILabel label, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			label.gradientColorEnd = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator ColorUISprite(UISprite sprite, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			sprite.color = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));

			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator ColorUISpriteWithDisable(UISprite sprite, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			sprite.color = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			
			// The object is switched on while alpha exceeds 0.001 and off once it drops to or
			// below that, so a fade to zero ends with it inactive and a fade up reactivates it.
			sprite.gameObject.SetActiveRecursively(sprite.color.a > 0.001f);

			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator FadeUISprite(UISprite sprite, float sourceAlpha, float destAlpha, AnimationCurve curve, float duration)
	{	
		// Only alpha animates; RGB is read from the sprite once when the enumerator first runs, so
		// colour changes made during the fade are overwritten.
		Color sourceColor = new Color(sprite.color.r, sprite.color.g, sprite.color.b, sourceAlpha);
		Color destColor = new Color(sprite.color.r, sprite.color.g, sprite.color.b, destAlpha);		
		
		yield return ColorUISprite(sprite, sourceColor, destColor, curve, duration);
	}
	
	public static IEnumerator FadeUILabel(UILabel label, float sourceAlpha, float destAlpha, AnimationCurve curve, float duration)
	{	
		Color sourceColor = new Color(label.color.r, label.color.g, label.color.b, sourceAlpha);
		Color destColor = new Color(label.color.r, label.color.g, label.color.b, destAlpha);
		
		Color sourceEffectColor = new Color(label.effectColor.r, label.effectColor.g, label.effectColor.b, sourceAlpha);
		Color destEffectColor = new Color(label.effectColor.r, label.effectColor.g, label.effectColor.b, destAlpha);
		
		Color sourceStrokeColor = new Color(label.strokeColor.r, label.strokeColor.g, label.strokeColor.b, sourceAlpha);
		Color destStrokeColor = new Color(label.strokeColor.r, label.strokeColor.g, label.strokeColor.b, destAlpha);
		
		Color sourceGradientColor = new Color(label.gradientColorEnd.r, label.gradientColorEnd.g, label.gradientColorEnd.b, sourceAlpha);
		Color destGradientColor = new Color(label.gradientColorEnd.r, label.gradientColorEnd.g, label.gradientColorEnd.b, destAlpha);
		
		// The label's four colours each keep their own captured RGB and share one alpha path,
		// curve and duration, passed together to FiberHelper.Compound.
		yield return FiberHelper.Compound(
			ColorUILabel(label, sourceColor, destColor, curve, duration),
			EffectColorUILabel(label, sourceEffectColor, destEffectColor, curve, duration),
			StrokeColorUILabel(label, sourceStrokeColor, destStrokeColor, curve, duration),
			GradientColorUILabel(label, sourceGradientColor, destGradientColor, curve, duration));
	}
	
	public static IEnumerator ShakeTransform(Transform transform, Vector3 sourceShake, Vector3 destShake, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		// The start position is captured once and each frame's offset is applied to it, so offsets
		// never accumulate.
		Vector3 position = transform.position;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			Vector3 maxPosition = Lerp(sourceShake, destShake, Interpolate(progress, curve));

			// Random.value*2-1 spans -1..1, so each axis offset is uniform within plus or minus
			// the interpolated amplitude; e.g. amplitude 0.5 and value 0.8 give 0.3. The final
			// frame is still randomised at destShake, so only a zero destShake returns exactly to
			// the start.
			transform.position = position + new Vector3(-maxPosition.x + maxPosition.x * UnityEngine.Random.value * 2, -maxPosition.y + maxPosition.y * UnityEngine.Random.value * 2, -maxPosition.z + maxPosition.z * UnityEngine.Random.value * 2);
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator MoveTransform(Transform transform, Vector3 sourcePosition, Vector3 destPosition, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			transform.position = Lerp(sourcePosition, destPosition, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator MoveLocalTransform(Transform transform, Vector3 sourcePosition, Vector3 destPosition, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{	
			if (transform == null)
			{
				yield break;
			}
			
			float progress = Mathf.Clamp01(timer / duration);
			
			transform.localPosition = Lerp(sourcePosition, destPosition, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Euler angles are blended per axis before conversion, so a y sweep from 350 to 10 turns back
	/// through 180 rather than the 20 degree way; the Quaternion overload below uses Slerp instead.
	/// </summary>
	public static IEnumerator RotateTransform(Transform transform, Vector3 sourceAngles, Vector3 destAngles, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			transform.localRotation = Quaternion.Euler(Lerp(sourceAngles, destAngles, Interpolate(progress, curve)));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator RotateTransform(Transform transform, Quaternion source, Quaternion dest, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			transform.localRotation = Quaternion.Slerp(source, dest, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Writes world rotation, whereas both RotateTransform overloads write localRotation.
	/// </summary>
	public static IEnumerator RotateGlobalTransform(Transform transform, Quaternion source, Quaternion dest, AnimationCurve curve, float duration)
	{	
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			transform.rotation = Quaternion.Slerp(source, dest, Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// The action runs on the first step whose accumulated time exceeds time, then the enumerator
	/// ends; with time 0 the first step sees timer 0, which is not greater, so it fires one frame
	/// later.
	/// </summary>
	public static IEnumerator TimedEvent(float time, Action action)
	{
		float timer = 0;
		
		while(true)
		{
			if (timer > time)
			{
				action();
				break;
			}
			
			timer += DeltaRealTime;
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Walks the Animation's states in enumeration order and returns the one at index, or null when
	/// index is past the end.
	/// </summary>
	private static AnimationState GetClipByIndex(Animation animation, int index)
	{
		int i = 0;
		foreach (AnimationState state in animation)
		{
			if (i == index)
			{
				return state;
			}
			i++;
		}
		return null;
	}
	
	/// <summary>
	/// Drives the first clip by hand: timeConversion rescales it to the requested length, e.g. a 2
	/// s clip with overrideDuration 4 gives 0.5, so it advances at half speed and lasts 4 s; zero
	/// or negative overrideDuration keeps the clip's own length.
	/// </summary>
	public static IEnumerator PlayAnimationRealTime(Animation animation, float overrideDuration)
	{	
		AnimationState anim = GetClipByIndex(animation, 0);
		anim.weight = 1;
		
		float wantedTime = overrideDuration > 0 ? overrideDuration : anim.length;
		float timeConversion = anim.length / wantedTime;

		while (anim.time < anim.length)
		{
			anim.time += DeltaRealTime * timeConversion;
			// Enabling the state only around Sample makes it shape this frame's pose without
			// letting it advance on its own between frames.
			anim.enabled = true;
			animation.Sample();
			anim.enabled = false;

			yield return null;
		}
	}
	
	public static IEnumerator PlayDefaultAnimation(Animation animation)
	{
		AnimationState anim = GetClipByIndex(animation, 0);

		animation.Play(anim.name);
		
		float elapsed = 0;
		
		while(elapsed < anim.length)
		{
			elapsed += Time.deltaTime;
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Linear fade with no curve; CustomFadeColor is cleared and FadeAmount forced to from before
	/// the loop, so the fade starts from a known state.
	/// </summary>
	public static IEnumerator FadeUICamera(float from, float to, float duration)
	{
		yield return new Fiber.OnExit(delegate()
		{
			// Snap to end when killed
			UICamera.FadeAmount = to;
		});

		float timer = 0;
		
		UICamera.CustomFadeColor = null;
		UICamera.FadeAmount = from;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);

			UICamera.FadeAmount = Mathf.Lerp(from, to, progress);

			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator FadeUICamera(Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{
		yield return new Fiber.OnExit(delegate()
		{
			// Clear the fade when killed
			UICamera.FadeAmount = 0;
			UICamera.CustomFadeColor = null;
		});
		
		float timer = 0;

		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);

			// FadeAmount follows the interpolated colour's alpha, so that alpha alone sets the
			// fade strength.
			UICamera.CustomFadeColor = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve));
			UICamera.FadeAmount = UICamera.CustomFadeColor.Value.a;

			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	/// <summary>
	/// Source and dest camera poses are read once when the enumerator starts; moving those cameras
	/// later does not change the path.
	/// </summary>
	public static IEnumerator AnimateCamera(Camera camera, UnityEngine.Camera source, UnityEngine.Camera dest, float duration, AnimationCurve movementCurve, AnimationCurve rotationCurve, AnimationCurve fieldOfViewCurve)
	{
		yield return AnimateCamera(
			camera,
			source.transform.position,
			dest.transform.position,
			source.transform.rotation,
			dest.transform.rotation,
			source.fieldOfView,
			dest.fieldOfView,
			duration,
			movementCurve,
			rotationCurve,
			fieldOfViewCurve);
	}
	
	/// <summary>
	/// Position, world rotation and field of view animate over one duration with separate curves,
	/// as three animations combined by FiberHelper.Compound.
	/// </summary>
	public static IEnumerator AnimateCamera(Camera camera, Vector3 p0, Vector3 p1, Quaternion r0, Quaternion r1, float f0, float f1, float duration, AnimationCurve movementCurve, AnimationCurve rotationCurve, AnimationCurve fieldOfViewCurve)
	{
		yield return FiberHelper.Compound(
			MoveTransform(camera.transform, p0, p1, movementCurve, duration),
			RotateGlobalTransform(camera.transform, r0, r1, rotationCurve, duration),
			FieldOfView(camera, f0, f1, duration, fieldOfViewCurve));
	}
	
	public static IEnumerator FieldOfView(Camera camera, float source, float dest, float duration, AnimationCurve curve)
	{
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			
			camera.fieldOfView = source + (dest - source) * Interpolate(progress, curve);
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public delegate Vector3 FollowPositionHandler(float progress);
	
	/// <summary>
	/// Both endpoints are recomputed each frame from the handlers using raw linear progress, then
	/// blended by curved progress, so moving targets are tracked; with no curve at progress 0.5 the
	/// result is the midpoint of source(0.5) and dest(0.5).
	/// </summary>
	public static IEnumerator FollowPosition(Transform transform, FollowPositionHandler source, FollowPositionHandler dest, AnimationCurve curve, float duration)
	{
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			transform.position = Lerp(source(progress), dest(progress), Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}
	
	public static IEnumerator FollowPositionLocal(Transform transform, FollowPositionHandler source, FollowPositionHandler dest, AnimationCurve curve, float duration)
	{
		float timer = 0;
		
		while(true)
		{
			float progress = Mathf.Clamp01(timer / duration);
			transform.localPosition = Lerp(source(progress), dest(progress), Interpolate(progress, curve));
			
			if (timer > duration)
			{
				break;
			}
			
			timer += DeltaRealTime;
			yield return null;
		}
	}	
	
	/// <summary>
	/// Reads localPosition and localRotation from the cameras instead of world values, then hands
	/// off to the local overload.
	/// </summary>
	public static IEnumerator AnimateCameraLocal(Camera camera, UnityEngine.Camera source, UnityEngine.Camera dest, float duration, AnimationCurve movementCurve, AnimationCurve rotationCurve, AnimationCurve fieldOfViewCurve)
	{
		yield return AnimateCameraLocal(
			camera,
			source.transform.localPosition,
			dest.transform.localPosition,
			source.transform.localRotation,
			dest.transform.localRotation,
			source.fieldOfView,
			dest.fieldOfView,
			duration,
			movementCurve,
			rotationCurve,
			fieldOfViewCurve);
	}
	
	/// <summary>
	/// Pairs MoveLocalTransform with the Quaternion RotateTransform, so position and rotation are
	/// both animated relative to the camera's parent.
	/// </summary>
	public static IEnumerator AnimateCameraLocal(Camera camera, Vector3 p0, Vector3 p1, Quaternion r0, Quaternion r1, float f0, float f1, float duration, AnimationCurve movementCurve, AnimationCurve rotationCurve, AnimationCurve fieldOfViewCurve)
	{
		yield return FiberHelper.Compound(
			MoveLocalTransform(camera.transform, p0, p1, movementCurve, duration),
			RotateTransform(camera.transform, r0, r1, rotationCurve, duration),
			FieldOfView(camera, f0, f1, duration, fieldOfViewCurve));
	}
}
