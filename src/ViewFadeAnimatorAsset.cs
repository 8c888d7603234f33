/*
 * Holds fade-in and fade-out settings as an asset and turns each into a coroutine for a given
 * transform. GetAnimation chooses by animationType, then runs the chosen animation's first step at
 * once. When Delay is positive it combines the animation with a wait.
 */
using System;
using System.Collections;

using UnityEngine;

public class ViewFadeAnimatorAsset : ScriptableObject
{
	public Anim FadeIn = new Anim(AnimationCurve.EaseInOut(0,0,1,1));
	/// <summary>
	/// The default fade-out curve runs 1 to 0, so the same from-to animations play backwards.
	/// </summary>
	public Anim FadeOut = new Anim(AnimationCurve.EaseInOut(0,1,1,0));
	
	public enum AnimationType
	{
		Scale,Move,Alpha,ShowHide
	}
	[Serializable]
	public class Anim
	{
		public Anim()
		{
			
		}
		public Anim(AnimationCurve curve)
		{
			Curve = curve;
		}
		
		public AnimationType animationType;
		public float Delay;
		public Vector3 MovementDelta;
		public float Duration = 0.3f;
		public AnimationCurve Curve = AnimationCurve.EaseInOut(0,0,1,1);
		public float Alpha = 0.5f;
		
		public IEnumerator GetAnimation(Transform transform,Vector3 localPosition, Vector3 localScale)
		{
			IEnumerator anim = null;
			switch(animationType)
			{
			case AnimationType.Scale:
				anim = FiberAnimations.ScaleTransform(transform,Vector3.zero,localScale,Curve,Duration);
				break;
			case AnimationType.Move:
				// Starts at the rest position plus MovementDelta and ends at rest; a delta of
				// (0,100,0) slides in from 100 units above.
				anim = FiberAnimations.MoveLocalTransform(transform,localPosition+MovementDelta,localPosition,Curve,Duration);
				break;
			case AnimationType.Alpha:
				// Only the first of UISprite, TextureQuad or UILabel found is faded. Alpha goes
				// from 0 to Alpha (default 0.5) and keeps the component's current rgb.
				UISprite sprite = transform.GetComponent<UISprite>();
				if(sprite != null)
				{
					Color c = sprite.color;
					anim = FiberAnimations.ColorUISprite(sprite,
						new Color(c.r,c.g,c.b,0),
						new Color(c.r,c.g,c.b,Alpha),
						Curve,Duration);
				}
				else
				{
					TextureQuad quad = transform.GetComponent<TextureQuad>();
					if(quad != null)
					{
						Color c = quad.color;
						anim = FiberAnimations.ColorTextureQuad(quad,
							new Color(c.r,c.g,c.b,0),
							new Color(c.r,c.g,c.b,Alpha),
							Curve,Duration);
					}
					else
					{
						UILabel label = transform.GetComponent<UILabel >();
						if(label != null)
						{
							Color c = label.color;
							anim = FiberAnimations.ColorUILabel(label,
								new Color(c.r,c.g,c.b,0),
								new Color(c.r,c.g,c.b,Alpha),
								Curve,Duration);
						}
					}
				}
				break;
			case AnimationType.ShowHide:
				anim = ShowHide(transform,Curve);
				break;
			}
                
			// Runs the first step here, at creation, before any delay wait is combined in front.
			anim.MoveNext();
			IEnumerator returnAnim;
			if(Delay > 0)
			{
				returnAnim = FiberHelper.Combine(FiberHelper.Wait(Delay),anim);
			}
			else
			{
				returnAnim = anim;
			}
				
			
			return returnAnim;
		}
		/// <summary>
		/// The leading yield is taken by GetAnimation's MoveNext. The active state is set on the
		/// fiber's first step: a curve starting below 0.5, like the default fade-in, shows the
		/// object and its children, and one starting at 1 hides them.
		/// </summary>
		IEnumerator ShowHide(Transform transform, AnimationCurve curve)
		{
			yield return null;
			transform.gameObject.SetActiveRecursively(curve.Evaluate(0) < 0.5f);
		
		}
		
	}
}
