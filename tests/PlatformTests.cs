/*
 * Checks the platform services after StartLibrary. Achievement and stats callbacks arrive on the
 * main thread, or fail when called from a worker thread or for stats outside ValidStats.
 * Controller disconnects raise the mock applet, optionally after a configured delay. AGLog prints
 * at once, while AGThreadLog queues lines and prints them under AGThreadLogManager on the next
 * frame. AGPlatformManager runs delayed setup actions once, in registration order, before its
 * per-frame update and late-update events.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NUnit.Framework;
using Rewired;
using UnityEngine;

public class PlatformTests : GameTest
{
    [Test]
    public void UnlockingAnAchievementCallsBackOnTheMainThreadAndFailsWithoutAContext()
    {
        StartLibrary();
        var achievements = AGPlatformManager.Instance.Achievements;
        var calls = new List<(string, AGAchievementUnlockResult, int)>();

        // The "state" string is passed unchanged to the callback, along with the result and the
        // calling thread.
        achievements.UnlockAchievement("state", new AchievementData("first"), (state, result) =>
            calls.Add((state, result, Thread.CurrentThread.ManagedThreadId)));
        // Waits for both the callback and the mock's log line, since they can arrive on different
        // frames.
        FramesUntil(() => calls.Count == 1 && Output.Contains("MOCK - Should unlock achievement:"));

        Assert.That(calls[0], Is.EqualTo(("state", AGAchievementUnlockResult.Success, Thread.CurrentThread.ManagedThreadId)));
        Assert.That(Output, Does.Contain("AGThreadLogManager - [INFO] - MockAchievements - MOCK - Should unlock achievement:"));
        AGAchievementUnlockResult? fromWorker = null;
        // From a worker thread the call must fail, and the callback has already run by the time
        // Wait returns, with no frames pumped.
        Task.Run(() => achievements.UnlockAchievement(0, new AchievementData("second"), (state, result) => fromWorker = result)).Wait();
        Assert.That(fromWorker, Is.EqualTo(AGAchievementUnlockResult.Failure));
    }

    [Test]
    public void StatsSucceedOnlyForAnIdInTheValidStats()
    {
        StartLibrary(new VelteNixConfig { ValidStats = new List<string> { "kills" } });
        // Stats readiness is separate from platform readiness, so it is polled on its own.
        FramesUntil(() => AGPlatformManager.Instance.PlayerStats.IsReady());
        var results = new Dictionary<string, AGStatsUpdateResult>();

        AGPlatformManager.Instance.PlayerStats.UpdateStats("kills", new StatsData("kills"), 3, (state, result) => results[state] = result);
        AGPlatformManager.Instance.PlayerStats.UpdateStats("deaths", new StatsData("deaths"), 1, (state, result) => results[state] = result);
        FramesUntil(() => results.Count == 2);
        // The new session uses a default config with no ValidStats, so even the "kills" stat must
        // fail; the results are keyed by state, hence "none".
        Engine.Play();
        StartLibrary();
        FramesUntil(() => AGPlatformManager.Instance.PlayerStats.IsReady());
        AGPlatformManager.Instance.PlayerStats.UpdateStats("none", new StatsData("kills"), 3, (state, result) => results[state] = result);
        FramesUntil(() => results.Count == 3);

        Assert.That(results["kills"], Is.EqualTo(AGStatsUpdateResult.Success));
        Assert.That(results["deaths"], Is.EqualTo(AGStatsUpdateResult.Failure));
        Assert.That(results["none"], Is.EqualTo(AGStatsUpdateResult.Failure));
    }

    [Test]
    public void TheDisconnectAppletComesAfterTheConfiguredSeconds()
    {
        AGCore.LogDebug = true;
        // The delay function returns 2 seconds; debug logging is on so that the connect line is
        // printed.
        StartLibrary(new VelteNixConfig { OnControllerDisconnectBeforeApplet = () => 2 });

        ReInput.PlugIn(3);
        ReInput.PullOut(3);
        // 19 frames of 0.1 s give 1.9 s, still short of the 2 s delay; 4 more frames bring it to
        // 2.3 s, and the applet appears.
        Frames(19);

        Assert.That(Output, Does.Contain("AGInputSystem - [DEBUG] - [AGInputSystem] - Connected id:Rewired.Controller  id:3"));
        Assert.That(Output, Does.Not.Contain("MOCK - Should ShowDisconnectApplet"));
        Frames(4);
        Assert.That(Output, Does.Contain("MockInputSystem - [INFO] - MOCK - Should ShowDisconnectApplet"));
    }

    [Test]
    public void WithoutADelayTheAppletComesNextFrameUnlessTheInputSystemIsDestroyed()
    {
        StartLibrary();

        AGPlatformManager.Instance.Input.CanApplyLayout();
        // With no delay configured, this pull-out shows the applet within two frames; after the
        // input system is destroyed, the second pull-out shows none, so the count is 1.
        ReInput.PullOut(1);
        Frames(2);
        ReInput.PullOut(2);
        Object.Destroy(AGPlatformManager.Instance.Input.gameObject);
        Frames(2);

        Assert.That(Output, Does.Contain("MockInputSystem - [INFO] - MOCK - CanApplyLayout"));
        Assert.That(Count("MOCK - Should ShowDisconnectApplet"), Is.EqualTo(1));
    }

    [Test]
    public void LogLinesAreTaggedAndThreadLinesPrintAtTheNextUpdate()
    {
        var log = new AGLog<PlatformTests>();
        var threadLog = new AGThreadLog<PlatformTests>();
        // This line is queued before the library starts and must still print once the library runs
        // frames.
        Task.Run(() => threadLog.Info("before the start")).Wait();
        StartLibrary();

        // GameTest turns debug logging off, so this line is hidden; after LogDebug is set to true,
        // the debug line below prints.
        log.Debug("hidden");
        log.Info("info");
        log.Warning("warning");
        log.Error("error");
        AGCore.LogDebug = true;
        log.Debug("debug");
        Task.Run(() =>
        {
            threadLog.Debug("worker debug");
            threadLog.Info("worker info");
            threadLog.Warning("worker warning");
            threadLog.Error("worker error");
        }).Wait();

        // Lines logged from worker threads are not printed until a frame runs.
        Assert.That(Output, Does.Not.Contain("hidden").And.Not.Contain("worker"));
        Assert.That(Output, Does.Contain("PlatformTests - [INFO] - info").And.Contain("PlatformTests - [WARNING] - warning")
            .And.Contain("PlatformTests - [ERROR] - error").And.Contain("PlatformTests - [DEBUG] - debug"));
        Frames(1);
        foreach (var level in new[] { "DEBUG", "INFO", "WARNING", "ERROR" })
        {
            Assert.That(Output, Does.Contain($"AGThreadLogManager - [{level}] - PlatformTests - worker {level.ToLower()}"));
        }
        Assert.That(Output, Does.Contain("AGThreadLogManager - [INFO] - PlatformTests - before the start"));
    }

    [Test]
    public void FrameEventsComeEachFrameAndDelayedActionsRunOnceInOrder()
    {
        // Init is called without waiting for readiness, so the setup actions and events below are
        // registered before the first frame.
        AGCore.Instance.Init(new VelteNixConfig { CustomSaveDataPath = SavePath });
        var manager = AGPlatformManager.Instance;
        var calls = new List<string>();
        manager.RegisterDelayedSetupActions(() => calls.Add("first"));
        manager.RegisterDelayedSetupActions(() => calls.Add("second"));
        manager.OnAgPlatformUpdate += () => calls.Add("update");
        manager.OnAgPlatformLateUpdate += () => calls.Add("late");

        Frames(2);

        // Both setup actions run once, in order, in the first frame before its update and late
        // update; later frames bring only the events.
        Assert.That(calls, Is.EqualTo(new[] { "first", "second", "update", "late", "update", "late" }));
    }

    [Test]
    public void AThrowingSetupActionRunsOnceAndTheRestAndAddedOnesRunNextFrame()
    {
        AGCore.Instance.Init(new VelteNixConfig { CustomSaveDataPath = SavePath });
        var manager = AGPlatformManager.Instance;
        var calls = new List<string>();
        manager.RegisterDelayedSetupActions(() => calls.Add("first"));
        manager.RegisterDelayedSetupActions(() => throw new System.InvalidOperationException("setup failed"));
        manager.RegisterDelayedSetupActions(() => manager.RegisterDelayedSetupActions(() => calls.Add("added")));
        manager.OnAgPlatformUpdate += () => calls.Add("update");

        // The expected list has two updates for three frames. The frame in which an action throws
        // emits no update. The action left over and the one it adds run on the next frame, and the
        // error text is logged only once.
        Frames(3);

        Assert.That(calls, Is.EqualTo(new[] { "first", "added", "update", "update" }));
        Assert.That(Count("setup failed"), Is.EqualTo(1));
    }
}
