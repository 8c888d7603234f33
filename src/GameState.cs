/*
 * Base for game states: Create stores the game and calls Initialize, Enabled calls OnEnabled or
 * OnDisabled only on a change, and GetLogic returns the coroutine built by Logic.
 */
using System.Collections;

public class GameState
{
	private bool enabled;

	protected Game game;

	public void Create(Game game)
	{
		this.game = game;
		// The field is set directly, so OnDisabled does not run during creation.
		this.enabled = false;
		this.Initialize(game);
	}

	public IEnumerator GetLogic()
	{
		return this.Logic();
	}

	public bool Enabled
	{
		get
		{
			return this.enabled;
		}
		set
		{
			if (this.enabled == value)
			{
				return;
			}
			this.enabled = value;
			if (this.enabled)
			{
				this.OnEnabled();
			}
			else
			{
				this.OnDisabled();
			}
		}
	}

	protected virtual void Initialize(Game game)
	{
	}

	protected virtual IEnumerator Logic()
	{
		return null;
	}

	protected virtual void OnEnabled()
	{
	}

	protected virtual void OnDisabled()
	{
	}
}
