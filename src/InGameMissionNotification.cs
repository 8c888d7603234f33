/*
 * Announces each mission completed during a run by sliding a panel in and back out. GameStarted
 * snapshots the character's active missions and subscribes to their progress events. The handler
 * queues each mission that becomes complete. Update advances the fiber and, whenever it is idle,
 * dequeues the next mission and starts its display, so completions appear one at a time in the
 * order they happened. GameEnded stops the fiber and unsubscribes the missions that are still
 * listed. Update does nothing until GameStarted has created the queue.
 */
using System.Collections;
using System.Collections.Generic;
using Fibers;
using UnityEngine;

public class InGameMissionNotification : MonoBehaviour
{
    public Transform pivot;
    public UILabel title;
    public UILabel description;
    public Transform shownPosition;
    public Transform hiddenPosition;
    private Fiber logic;
    private List<Mission> activeMissions;
    private Game game;
    private Queue<Mission> completedMissions;
	
    private void Start()
    {
        this.logic = new Fiber(FiberBucket.Manual);
    }

    public void GameStarted(Game game)
    {
        this.game = game;
        // Takes a copy, so GameEnded unsubscribes exactly the missions that were subscribed here.
        this.activeMissions = new List<Mission>(game.Director.UserSettings.Characters.Current.Missions.ActiveMissions);

        foreach (var mission in this.activeMissions)
        {
            mission.ProgressChanged += this.HandleItemProgressChanged;
        }

        this.completedMissions = new Queue<Mission>();
    }

    public void GameEnded(Game game)
    {
        if (this.logic == null)
        {
            return;
        }

        this.logic.Terminate();

        foreach (var mission in this.activeMissions)
        {
            mission.ProgressChanged -= this.HandleItemProgressChanged;
        }

        this.activeMissions.Clear();
    }

    private void HandleItemProgressChanged(Mission mission)
    {
        if (mission.IsComplete)
        {
            this.completedMissions.Enqueue(mission);
            // Unsubscribing on completion means a mission is queued at most once, even if it
            // reports progress again.
            mission.ProgressChanged -= this.HandleItemProgressChanged;
        }
    }

    private void Update()
    {
        if (this.completedMissions == null)
        {
            return;
        }

        if (this.logic != null)
        {
            this.logic.Step();
        }

        if (this.logic.IsTerminated && this.completedMissions.Count > 0)
        {
            // A new display starts only after the previous one has ended, so queued missions play
            // in FIFO order.
            this.logic.Start(this.ShowMissionComplete(this.completedMissions.Dequeue()));
        }
    }

    private IEnumerator ShowMissionComplete(Mission mission)
    {
        // Registers an exit callback with the fiber that puts the panel back at the hidden
        // position when this routine exits.
        yield return new Fiber.OnExit(delegate
            {
                this.pivot.transform.position = this.hiddenPosition.position;
            });

        this.game.Director.Sounds.notification.Play();

        this.title.text = mission.Definition.FormattedTitle;
        this.description.text = mission.Definition.FormattedDescription;
	
        yield return FiberAnimations.MoveTransform(pivot, hiddenPosition.position, shownPosition.position, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), .5f);
        // The full display lasts 0.5 s in, 3.5 s shown and 0.5 s out, 4.5 s in all.
        yield return new Fiber.Wait(3.5f);
        yield return FiberAnimations.MoveTransform(pivot, shownPosition.position, hiddenPosition.position, AnimationCurve.EaseInOut(0f, 0f, 1f, 1f), .5f);
    }
}
