/*
 * Queues notifications and slides them in and out one at a time. ShowNotification adds an entry to
 * a queue created on first use. Each Update steps the fiber and, once it has terminated, dequeues
 * the next entry and starts its animation. The animation fills every message pivot, shows only the
 * one matching the type, moves the pivot in over 0.4 s, waits the duration and moves it back out.
 * Finished is true when nothing is queued and no animation is running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class NotificationView : View, IGameView
{
	public Transform pivot;
	public Transform shownPosition;
	public Transform hiddenPosition;

	public MessagePivot[] messagePivots;

	public enum MessageType
	{
		None,
		Mission,
		Bucks,
		Coins,
		Achievement,
		Token,
		DailyEvent,
		ShieldOnce,
	}

	private Fiber logic;

	private Queue<Notification> notifications;

	private Game game;

	protected override void Awake()
	{
		logic = new Fiber(FiberBucket.Manual);
	}

	public void ShowNotification(string title, string message)
	{
		// The two-argument form uses the Mission layout and a 3.5 s display.
		ShowNotification(title, message, MessageType.Mission, 3.5f, null);
	}

	public void ShowNotification(string title, string message, MessageType messageType, float duration = 2f, string icon = null)
	{
		if (notifications == null)
		{
			notifications = new Queue<Notification>();
		}
		Notification notification = new Notification();
		notification.title = title;
		notification.message = message;
		notification.messageType = messageType;
		notification.duration = duration;
		notification.icon = icon;
		notifications.Enqueue(notification);
	}

	private void Update()
	{
		if (notifications == null)
		{
			return;
		}
		if (logic != null)
		{
			logic.Step();
		}
		// Starting only after termination keeps one notification on screen at a time, in the order
		// they were queued.
		if (logic.IsTerminated && notifications.Count > 0)
		{
			logic.Start(ShowNotification(notifications.Dequeue()));
		}
	}

	private IEnumerator ShowNotification(Notification notification)
	{
		// The exit handler puts the pivot back at its hidden position even if the fiber is
		// terminated mid-animation.
		yield return new Fiber.OnExit(new Fiber.OnExitHandler(delegate
		{
			pivot.transform.position = hiddenPosition.position;
		}));
		
		game.Director.Sounds.notification.Play();
		int i = 0;
		while (i < messagePivots.Length)
		{
			messagePivots[i].Refresh(notification.title, notification.message, notification.messageType, notification.icon);
			i++;
		}
		yield return FiberAnimations.MoveTransform(pivot, hiddenPosition.position, shownPosition.position, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), 0.4f);
		yield return new Fiber.Wait(notification.duration);
		yield return FiberAnimations.MoveTransform(pivot, shownPosition.position, hiddenPosition.position, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), 0.4f);
	}

	public void Initialize(GameMenu gameMenu)
	{
		game = gameMenu.Game;
	}

	public bool Finished
	{
		get
		{
			return (notifications == null || notifications.Count == 0) && logic.IsTerminated;
		}
	}

	[Serializable]
	public class MessagePivot
	{
		public MessageType messageType;

		public GameObject pivot;

		public UILabel title;

		public UILabel message;

		public UISprite icon;

		public void Refresh(string titleText, string messageText, MessageType type, string iconImage)
		{
			// A pivot whose type differs is hidden; the icon changes only when both a sprite and
			// an icon name exist.
			bool active = messageType == type;
			pivot.SetActive(active);
			if (active)
			{
				if (title != null)
				{
					title.text = titleText;
				}
				if (message != null)
				{
					message.text = messageText;
				}
				if (icon != null && iconImage != null)
				{
					icon.spriteName = iconImage;
					icon.MakePixelPerfect();
				}
			}
		}
	}

	private class Notification
	{
		public string title;

		public string message;

		public MessageType messageType;

		public float duration;

		public string icon;
	}
}
