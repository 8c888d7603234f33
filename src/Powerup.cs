/*
 * Base class for powerups: Begin wraps the subclass Logic coroutine in a manually stepped fiber
 * and calls Started, Step advances it, and End terminates it and calls Ended. IsFinished reports
 * the fiber's termination.
 */
using UnityEngine;
using System.Collections;
using Fibers;

public abstract class Powerup : MonoBehaviour
{
		private Fiber logic;

		protected Game game;
		protected GamePlayer player;

		private bool endedWasCalled;

		public PowerupType powerupType;

		public event System.Action<Powerup> OnEnded;

		public void Begin (Game game, GamePlayer player)
		{
				this.game = game;
				this.player = player;
				// Logic() is a C# iterator, so its body does not run until the first Step, after
				// Started has set things up.
				logic = new Fiber (Logic (), FiberBucket.Manual);

				Started ();

				endedWasCalled = false;
		}

		public void End ()
		{
				logic.Terminate ();

				// Ended and the finish sound run only on the first End; OnEnded is raised on every
				// call.
				if (!endedWasCalled) {
						Ended ();

						game.Director.Sounds.powerupFinished.Play ();
				}

				endedWasCalled = true;

				if (OnEnded != null) {
						OnEnded (this);
				}
		}

		public void Destroy ()
		{
				game.Powerups.DestroyPowerup (this);
		}

		protected abstract void Started ();

		protected abstract void Ended ();

		protected abstract IEnumerator Logic ();

		public void Step ()
		{
				logic.Step ();
		}

		public bool IsFinished
		{
				get
				{
						// Becomes true when Logic finishes or End terminates the fiber.
						return logic.IsTerminated;
				}
		}

		public virtual void SkateDistanceChanged (int delta)
		{}
}
