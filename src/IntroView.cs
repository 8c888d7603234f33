/*
 * Plays the intro logos. Begin starts a manually stepped fiber that fades the logos in and out
 * over fractions of the given duration, and Finish then hides them, releases their textures and
 * sets Finished. A key press replaces this with a short fade-out before the same Finish and
 * invokes OnSkipClicked. Initialize must run first to create the fiber.
 */
using UnityEngine;
using System.Collections;
using Fibers;

public class IntroView : View, IGameView
{
	public TextureQuad[] logos;
	public ParticleSystem bats;
	
	Fiber fiber;
	bool finished;
	public System.Action OnSkipClicked;

	public void Initialize(GameMenu gameMenu)
	{
		fiber = new Fiber(FiberBucket.Manual);
		
		for (int i = 0; i < logos.Length; i++) {
			logos[i].gameObject.SetActive(false);
		}
	}

	public bool Finished 
	{ 
		get { return finished; }
	}

	void Update()
	{
		if (fiber != null) {
			fiber.Step();
		}

		// Any key press triggers the skip path, which returns early once the intro has finished.
		if(Input.anyKeyDown){
			SkipClicked(new UIEvent());
		}

	}

	public void Begin(float duration)
	{
		fiber.Start(Logic(duration));
		finished = false;
	}

	IEnumerator Logic(float duration)
	{
		// With a duration of 5 s: wait 1 s, fade in over 0.75 s, hold 2 s, fade out over 0.5 s, so
		// the sequence takes 4.25 s in total.
		for (int i = 0; i < logos.Length; i++) {
			logos[i].color = new Color(1, 1, 1, 0);
			logos[i].gameObject.SetActive(true);
		}
		yield return FiberHelper.Wait(duration * 0.2f);
		yield return ColorTextureQuads(logos, logos[0].color, Color.white, AnimationCurve.EaseInOut(0, 0, 1, 1), duration * 0.15f);
		yield return FiberHelper.Wait(duration * 0.4f);
		yield return ColorTextureQuads(logos, logos[0].color, new Color(1, 1, 1, 0), AnimationCurve.EaseInOut(0, 0, 1, 1), duration * 0.1f);

		yield return Finish();
	}

	IEnumerator Finish()
	{
		for (int i = 0; i < logos.Length; i++) {
			UnloadTextureOnTextureQuad(logos[i]);
		}
		finished = true;
		yield break;
	}

	void UnloadTextureOnTextureQuad(TextureQuad quad)
	{
		quad.gameObject.SetActive(false);
		
		// The material reference is cleared before the texture is unloaded, so the quad no longer
		// points at the released asset.
		Texture texture = quad.renderer.sharedMaterial.mainTexture;
		
		quad.renderer.sharedMaterial = null;
		Resources.UnloadAsset(texture);
	}

	IEnumerator SkipLogic()
	{
		yield return ColorTextureQuads(logos, logos[0].color, new Color(1, 1, 1, 0), AnimationCurve.EaseInOut(0, 0, 1, 1), 0.2f);

		yield return Finish();
	}

	void SkipClicked(UIEvent e)
	{
		if (finished)
			return;
		
		// Restarting the fiber replaces the running Logic, so the quads fade out from whatever
		// color they show now.
		fiber.Start(SkipLogic());
		if (OnSkipClicked != null) {
			OnSkipClicked();
		}
	}

	static IEnumerator ColorTextureQuads(TextureQuad[] quads, Color sourceColor, Color destColor, AnimationCurve curve, float duration)
	{
		float timer = 0;
		// The loop draws one last frame at progress 1 after the timer passes duration, so the
		// destination color is always applied.
		while (true) {
			float progress = Mathf.Clamp01(timer / duration);

			for (int i = 0; i < quads.Length; i++) {
				quads[i].color = Color.Lerp(sourceColor, destColor, Interpolate(progress, curve)); 
			}
			if (timer > duration) {
				break;
			}
			
			timer += FiberAnimations.DeltaRealTime;
			yield return null;
		}
	}

	static float Interpolate(float value, AnimationCurve curve)
	{
		return curve == null ? value : curve.Evaluate(value);
	}
}
