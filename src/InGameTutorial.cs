/*
 * Drives an in-game tutorial panel whose pages are task (0), failure (1) and success (2). SetTask
 * sets the slot count and message and resets progress. Each CompleteTask fills one slot and
 * reports when all slots are filled. Fail and Succeed show their pages through a fiber that Update
 * steps, then switch the page again after a delay.
 */
using System.Collections;
using UnityEngine;

public class InGameTutorial : MonoBehaviour {
    public PageSelector states;
    public UILabel taskText;
    public UILabel failText;
    public UILabel succeedText;
    public SlotProgressBar taskBar;
    public ParticleSystem succesParticleEffect;
    public InGameView inGameView;
    
    Fibers.Fiber fiber;
    Game game;
   
    public void Initialize (Game game) {
        this.game = game;
        fiber = new Fibers.Fiber(Fibers.FiberBucket.Manual);
        states.SelectedPage = 0;
        states.ForcePageSwitch();

        // Only the slot at Progress-1, the one just filled, gets the particle burst and tick
        // sound. With Progress 3 that is slot index 2.
        taskBar.SlotBehaviour = (slot, active, index) => {
            slot.transform.localScale = Vector3.one;

            if (index == taskBar.Progress-1) {
                succesParticleEffect.transform.position = slot.transform.position + new Vector3(0,0,-0.2f);
                succesParticleEffect.Play();
                game.Director.Sounds.tutorialStepTick.Play();
            }
        };
    }
    void Update () {
        if (fiber != null) {
            fiber.Step();
        }
    }

    public void SetTask (string taskMessage, int totalCount, bool showHand) {
        taskBar.SlotCount = totalCount;
        taskText.text = taskMessage;

        ResetTasks();
        states.SelectedPage = 0;
        // Terminating the fiber cancels any pending page switch from an earlier Fail or Succeed,
        // so it cannot override page 0.
        fiber.Terminate();
    }

    // Return true if we've reached the goal
    public bool CompleteTask () {
        taskBar.Progress++;
        // With 4 slots the first three calls return false and the fourth returns true.
        return taskBar.Progress >= taskBar.SlotCount;
    }

    public void ResetTasks () {
        taskBar.Progress = 0;
    }

    public void Fail (string message) {
        states.SelectedPage = 1;
        failText.text = message;
        // The failure page shows for 2 s, then page 0 returns.
        fiber.Start(FailCr(2f, 0));
        game.Director.Sounds.tutorialStepFail.Play();
    }

    public void Succeed (string message, float timer = 1) {
        succeedText.text = message;
        // Waits 0.5 s, plays the completion sound and shows page 2, then after timer seconds
        // selects page -1.
        fiber.Start(Succes(0.5f, timer, -1));
    }


    // ---- Coroutines

    IEnumerator FailCr (float delay, int page) {
        yield return FiberHelper.Wait(delay);
        states.SelectedPage = page;
    }
    IEnumerator Succes (float delay1, float delay2, int page) {
        yield return FiberHelper.Wait(delay1);
        game.Director.Sounds.tutorialStepComplete.Play();
        states.SelectedPage = 2;
        yield return FiberHelper.Wait(delay2);
        states.SelectedPage = page;
    }
}
