/*
 * Tests for the game's event bus: handlers are added by event name, queued events run during frame
 * steps, and several data arguments arrive packed together. FreshEventBus resets the engine and
 * makes a new bus object for tests that need only the bus. Two tests instead play into a level
 * through commands in this process and check a delayed scene switch and a trident strike.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The game's event bus (GameEventManagerIc), run in the stand-in engine's frame loop.</summary>
[Collection("Engine")]
public class GameEventTests
{
    /// <summary>
    /// Engine.Reset clears the scene first, so each test that calls this runs against one newly
    /// made bus object.
    /// </summary>
    static void FreshEventBus()
    {
        Engine.Reset();
        new GameObject("GameEventManager").AddComponent<GameEventManagerIc>();
    }

    [Fact]
    public void EventQueuedWhileDispatchingRunsOnTheNextFrame()
    {
        FreshEventBus();
        List<string> lSeen = new List<string>();
        // This handler queues B while A is being dispatched; the asserts show B waits for the
        // second Step (frame 2) and does not run in frame 1.
        GameEventManagerIc.AddHandler("A", e => { lSeen.Add("A" + Time.frameCount); GameEventManagerIc.EnqueueEvent("B", null); });
        GameEventManagerIc.AddHandler("B", e => lSeen.Add("B" + Time.frameCount));
        GameEventManagerIc.EnqueueEvent("A", null);
        Engine.Step();
        Assert.Equal(new[] { "A1" }, lSeen);
        Engine.Step();
        Assert.Equal(new[] { "A1", "B2" }, lSeen);
    }

    [Fact]
    public void SeveralArgumentsReachTheHandlerAsOneArrayInCallOrder()
    {
        FreshEventBus();
        object[] lData = null;
        // With two data arguments, mEventData arrives as an object[] in the order given to
        // EnqueueEvent, so this cast holds.
        GameEventManagerIc.AddHandler("VillageBuildingMouseEnter", e => lData = (object[])e.mEventData);
        GameEventManagerIc.EnqueueEvent("VillageBuildingMouseEnter", 3, "Forge");
        Engine.Step();
        Assert.Equal(new object[] { 3, "Forge" }, lData);
    }

    [Fact]
    public void PlayHandlersDelayedSceneSwitchReachesTheGameManager()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0);
        Commands lCommands = lRun.InProcess();
        foreach (string l in Journey.ToLevel) { lCommands.Run(l); }
        PlayHandler lPlay = Object.FindObjectOfType<PlayHandler>();
        // EnqueueSceneSwitchDelayed is non-public, so it is reached by reflection; its iterator
        // runs as a coroutine with a 0.5 s delay, which the 1 s wait covers.
        lPlay.StartCoroutine((System.Collections.IEnumerator)typeof(PlayHandler).GetMethod("EnqueueSceneSwitchDelayed",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(lPlay, new object[] { "Tower", 0.5f }));
        lCommands.Run("wait 1");
        Assert.Equal("Tower", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    /// <summary>A trident whose square has lost its rune by the time it strikes (here a blocked square) still strikes it and ends.</summary>
    [Fact]
    public void TridentOnASquareWithoutARuneStrikesTheSquareAndEnds()
    {
        PlayerRun lRun = new PlayerRun();
        Journey.SeedReturningPlayer(lRun, 0);
        Commands lCommands = lRun.InProcess();
        foreach (string l in Journey.Concat(Journey.ToLevel, "wait 3")) { lCommands.Run(l); }
        Square lEmpty = BoardManager.GetBoardGrid()[0, 0];
        object lStruck = null;
        GameEventManagerIc.AddHandler("CallLightning", e => lStruck = e.mEventData);
        // Counted before the event, so the later assert checks that the strike threw no exception.
        int lErrors = Engine.ExceptionCount;
        GameEventManagerIc.EnqueueEvent("TridentUsed", new SquareInfo(lEmpty, 0, 0));
        lCommands.Run("wait 1");
        Assert.Equal(lErrors, Engine.ExceptionCount);
        Assert.Equal(lEmpty.transform.position, lStruck);
    }

    [Fact]
    public void RemovedHandlerNoLongerRuns()
    {
        FreshEventBus();
        int lCalls = 0;
        // Kept in a variable so RemoveHandler gets the same delegate instance that was added.
        GameEventHandler lHandler = e => lCalls++;
        GameEventManagerIc.AddHandler("X", lHandler);
        GameEventManagerIc.RemoveHandler("X", lHandler);
        GameEventManagerIc.EnqueueEvent("X", null);
        Engine.Step();
        Assert.Equal(0, lCalls);
    }
}
