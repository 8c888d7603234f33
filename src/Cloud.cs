/*
 * Runs a timed Cloud powerup. On start it fires the pickup event, plays the collect sound and
 * notifies the session. Its logic then counts TimeLeft down from the character database's value,
 * one frame at a time, until it is no longer positive.
 */
using Fibers;
using System.Collections.Generic;

public class Cloud : Powerup
{
    protected override void Started()
    {
        game.Director.GameEventManager.FireEvent(GameEventType.PickupCloud);
        game.Director.Sounds.powerupRainbowCollect.Play();
        game.Session.NotifyPowerupPickedUp(PowerupType.Cloud, game);
    }

    protected override void Ended()
    {
        
    }

    public float TimeLeft { get; private set; }

    protected override System.Collections.IEnumerator Logic()
    {        
        TimeLeft = game.Director.characterDatabase.GetPowerupValue(PowerupType.Cloud, game);
        while (TimeLeft > 0.0f)
        {
            TimeLeft -= UnityEngine.Time.deltaTime;
            yield return null;
        }
    }
}
