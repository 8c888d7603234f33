/*
 * Shows text messages one at a time on a single label: a 0.3 s fade in, a hold, then a 0.3 s fade
 * out. ShowMessage pushes onto a stack, so the most recently added pending message is shown next.
 * The Logic fiber is advanced from Update. Initialize must run before ShowMessage, because it
 * creates the stack.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class InGameMessages : MonoBehaviour 
{
	public UILabel label;

	private Stack<Message> messages;
	private Fiber logic;
		
	public void ShowMessage(string text, float duration)
	{
		this.messages.Push(new Message{ message = text, Timer = duration });    
    }
	
	public void Initialize(Game game)
	{
		this.logic = new Fiber(Logic(), FiberBucket.Manual);
				
		this.messages = new Stack<Message>();
	}
	
	private void Update()
	{
		if (this.logic != null)
		{
			this.logic.Step();
		}
	}
	
	private IEnumerator Logic()
	{
		while (true)
		{
			if (this.messages.Count > 0)
			{
				this.label.gameObject.SetActive(true);
				// Control returns to this loop only after the whole message finishes, which takes
				// 0.6 s plus its duration, so messages never overlap.
				yield return ShowMessage(this.messages.Pop());
			}
			else
			{
				// The label stays hidden while nothing is pending.
				this.label.gameObject.SetActive(false);
				yield return null;
			}
		}	
	}
	
	private IEnumerator ShowMessage(Message message)
	{
		this.label.text = message.message;
		
		yield return FiberAnimations.FadeUILabel(this.label, 0f, 1f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), 0.3f);
		yield return FiberHelper.Wait(message.Timer);
		yield return FiberAnimations.FadeUILabel(this.label, 1f, 0f, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), 0.3f);		
	}

	private class Message
	{
		public string message;
		public float Timer;	
	}
}
