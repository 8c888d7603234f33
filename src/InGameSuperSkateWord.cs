/*
 * Displays the current super skate word as a centred row of pooled letter tiles, sliding between a
 * visible and an invisible pivot. Four manual fibers are advanced in Update while the game is not
 * paused. They handle word changes, the timed show after each collected letter, the celebration,
 * and the slide itself. GameStarted subscribes to session events and handles the current word
 * immediately. On a word change the display hides, waits for the slide to finish, stops any
 * celebration and rebuilds the tiles. Collecting every letter stops the per-letter shows, slides
 * the word in and runs Celebrate until Clear or the next word change terminates it.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class InGameSuperSkateWord : MonoBehaviour 
{
	public GamePrefabPool letterPool;
	public Transform pivot;
	public Transform visiblePivot;
	public Transform invisiblePivot;
	
	private Game game;
	
	private Fiber animateFiber;
	private Fiber celebrateFiber;
	private Fiber visibleFiber;
	private Fiber changeWordFiber;

	private List<InGameSuperSkateLetter> letters;
	private string previousWord;
	private bool visible;

	public void Initialize(Game game)
	{
		this.game = game;
		
		this.animateFiber = new Fiber(FiberBucket.Manual);
		this.celebrateFiber = new Fiber(FiberBucket.Manual);
		this.letters = new List<InGameSuperSkateLetter>();
		this.visibleFiber = new Fiber(FiberBucket.Manual);
		this.changeWordFiber = new Fiber(FiberBucket.Manual);

		// The display starts in its hidden position.
		this.pivot.localPosition = this.invisiblePivot.localPosition;
		this.visible = false;
	}
	
	public void GameStarted(Game game)
	{			
		game.Session.SuperSkate.WordChanged += HandleGameSessionSuperSkateWordChanged;
		game.Session.SuperSkate.AllLettersCollectedChanged += HandleGameSessionSuperSkateAllLettersCollectedChanged;
			
		// Handles the session's current word right away, because no change event has fired for it
		// yet.
		HandleGameSessionSuperSkateWordChanged(game.Session.SuperSkate);
	}
	
	public void Clear()
	{		
		this.DeleteWord();
		this.previousWord = null;
		// previousWord is cleared first, so the next ChangeWord builds its word without waiting
		// for a hide slide.
		this.Visible = false;
		
		if(this.changeWordFiber != null)
		{
			this.changeWordFiber.Terminate();
		}
		
		if(this.animateFiber != null)
		{
			this.animateFiber.Terminate();
		}
						
		if(this.celebrateFiber != null)
		{
			this.celebrateFiber.Terminate();
		}
		
		if(this.visibleFiber != null)
		{
			this.visibleFiber.Terminate();
		}

		this.pivot.localPosition = this.invisiblePivot.localPosition;
	}
	
	private void DeleteWord()
	{
		if(this.letters == null)
		{
			return;
		}
		
		for(int i = 0; i < this.letters.Count; i++)
		{
			var letter = this.letters[i];
			// Each tile is detached and reset to inactive before it goes back to the pool, so a
			// reused tile does not keep this parent or a lit state.
			letter.transform.parent = null;
			letter.IsActive = false;
			this.letterPool.Release(letter.gameObject);
		}
		this.letters.Clear();
	}
	
	private void CreateWord(string word)
	{
		this.DeleteWord();
		// previousWord is recorded even when the word is empty, so only a null word skips the hide
		// on the next change.
		this.previousWord = word;
		
		if(string.IsNullOrEmpty(word))
		{
			return;
		}

		
		foreach(var letter in word)
		{
			var go = this.letterPool.Get<InGameSuperSkateLetter>();			
			NGUITools.SetLayer(go.gameObject, this.gameObject.layer);            
			go.transform.parent = this.pivot;
			// New tiles play particles when lit, until Celebrate turns this off.
			go.ParticleEnabled = true;
			go.SetLetter(letter.ToString());
			go.IsActive = false;
			this.letters.Add(go);			
		}
		
		this.AlignWord();
	}
	
	public void UpdateWord(int letterIndex)
	{
		// Every tile is re-read from the session instead of only the newly collected one.
		for(int i = 0; i < this.letters.Count; i++)
		{
			this.letters[i].IsActive = this.game.Session.SuperSkate.IsLetterCollected(i);
		}
	}

	public void AlignWord()
	{
		float width = 0f;
		for(int i = 0; i < this.letters.Count; i++)
		{
			var item = this.letters[i];
			width += item.container.size.x;
		}
		
		// Centres the row on the pivot. For example, widths 20, 30 and 20 total 70, so x starts at
		// -35 and the centres fall at -25, 0 and 25. The z step of 0.1 per letter separates the
		// tiles' depth.
		float x = -width * 0.5f;
		for(int i = 0; i < this.letters.Count; i++)
		{
			Vector2 size = this.letters[i].container.size;
			this.letters[i].transform.localPosition = new Vector3(x + size.x * 0.5f, 0, i * 0.1f);
			x += size.x;
		}
	}

	private void HandleGameSessionSuperSkateAllLettersCollectedChanged (GameSessionSuperSkate obj)
	{
		if(obj.AllLettersCollected == true)
		{
			// After this, collecting letters no longer starts the 5 s show that would hide the
			// word during the celebration.
			this.game.Session.SuperSkate.LetterIndexChanged -= HandleGameSessionSuperSkateLetterIndexChanged;

			this.Visible = true;		
			this.celebrateFiber.Start(Celebrate());
		}
	}

	private void HandleGameSessionSuperSkateWordChanged(GameSessionSuperSkate obj)
	{
		this.changeWordFiber.Start(this.ChangeWord(obj.Word));
		// Steps the new fiber once straight away instead of waiting for the next Update.
		this.changeWordFiber.Step();

		if(obj.Word != null)
		{
			this.game.Session.SuperSkate.LetterIndexChanged += HandleGameSessionSuperSkateLetterIndexChanged;
		}
	}
	
	private void HandleGameSessionSuperSkateLetterIndexChanged(GameSessionSuperSkate obj)
	{
		// Each collected letter starts a 5 s show on the animate fiber.
		this.animateFiber.Start(this.ShowForDuration(5f));
		
		this.UpdateWord(obj.LetterIndex);
	}
	
	private void Update()
	{
		if(this.game == null)
		{
			return;
		}
		
		// Pausing freezes all four fibers.
		if(this.game.Paused)
		{
			return;
		}
		
		if(this.changeWordFiber != null)
		{
			this.changeWordFiber.Step();
		}
		
		if(this.animateFiber != null)
		{
			this.animateFiber.Step();
		}
		
		if(this.celebrateFiber != null)
		{
			this.celebrateFiber.Step();
		}
		
		if(this.visibleFiber != null)
		{
			this.visibleFiber.Step();
		}
	}
	
	private IEnumerator ChangeWord(string word)
	{		
		if (this.previousWord != null)
		{
            this.Visible = false;
			// Waits until the slide out has finished, so the tiles are swapped while the word is
			// off screen.
			while (this.visibleFiber.IsTerminated == false)
			{
				yield return null;
			}
		}
        
    	this.celebrateFiber.Terminate();
		this.CreateWord (word);
	}
	
	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			if(this.visible == value)
			{
				return;
			}
			this.visible = value;
			
			// The slide starts from the pivot's current position, so a reversal mid-slide
			// continues from where the pivot is and takes 0.5 s.
			this.visibleFiber.Start(this.MoveLocalTransform(this.visible ? this.visiblePivot.localPosition : this.invisiblePivot.localPosition));
		}	
	}
	
	private IEnumerator ShowForDuration(float time)
	{
		this.Visible = true;
		yield return FiberHelper.Wait(time);
		this.Visible = false;
	}
	
	
	private IEnumerator MoveLocalTransform(Vector3 target)
	{
		yield return FiberAnimations.MoveLocalTransform
		(
			this.pivot,
			this.pivot.localPosition,
			target,
			AnimationCurve.EaseInOut(0f, 0f, 1f, 1f),
			0.5f
		);
	}
	
	private IEnumerator Celebrate()
	{
        // disable particle effect if we're celebrating
        for (int i = 0; i < this.letters.Count; i++)
        {
            this.letters[i].ParticleEnabled = false;
        }

		bool on = false;
		// Ten toggles 0.1 s apart flash all letters for 1 s, ending with them lit.
		for(int i = 0; i < 10; i++)
		{
			for(int j = 0; j < this.letters.Count; j++)
			{
				this.letters[j].IsActive = on;
			}
			on = !on;
			yield return new Fiber.Wait(0.1f);
		}
		
		int index = 0;
		while(true)
		{
			// The highlight bounces along the word. With 5 letters, indices 0 to 8 light slots 0,
			// 1, 2, 3, 4, 3, 2, 1, 0. A single letter stays on slot 0.
			int slot = (int)Mathf.PingPong(index, this.letters.Count-1);
			
			for(int i = 0; i < this.letters.Count; i++)
			{
				this.letters[i].IsActive = slot == i;
			}
			
			index++;
			yield return new Fiber.Wait(0.08f);
		}		
	}
}
