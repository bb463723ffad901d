/*
 * Sends player stat updates through a backend object, which GetImplementation always makes a
 * MockStats. On the singleton's awake the backend is created and its Init starts on the thread
 * pool. UpdateStats runs each update on the thread pool, where it is refused until the backend is
 * ready and unless the core config lists the stat id. It then returns to the caller's
 * synchronization context to log and invoke the callback. Exceptions in the background work become
 * Failure results rather than faulted tasks.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

// ReSharper disable once CheckNamespace
public readonly struct StatsData
{
    public readonly string StatsId;

    public StatsData(string statsId)
    {
        StatsId = statsId;
    }

    public override string ToString()
    {
        // A struct's base ToString gives its type name, so this prints the type name, then "
        // StatsId:" and the id.
        return base.ToString() + " StatsId:" + StatsId;
    }
}

public class AGPlatformStats : AGSingletonMonoBehaviour<AGPlatformStats>
{
    private static readonly AGLog<AGPlatformStats> Log = new AGLog<AGPlatformStats>();
    private static readonly AGThreadLog<AGPlatformStats> ThreadLog = new AGThreadLog<AGPlatformStats>();

    /// <summary>
    /// Null until SingletonAwake, so IsReady reports false before then and while the backend's Init
    /// is still running.
    /// </summary>
    private IPlatformStats _implementation;

    private IPlatformStats GetImplementation()
    {
        Log.Debug("This platform doesn't support Stats. Will use a MockStats, so you can check logs and see when Stats would happen");
        return new MockStats();
    }

    protected override void SingletonAwake()
    {
        base.SingletonAwake();
        // The null check stops a repeated SingletonAwake from creating and starting a second
        // backend.
        if (_implementation == null)
        {
            _implementation = GetImplementation();
            InitStats(_implementation);
        }
    }

    /// <summary>
    /// Only logs; the backend is set up in SingletonAwake.
    /// </summary>
    public void Init()
    {
        Log.Debug($"################################## {GetType().Name}");

    }

    internal bool IsReady()
    {
        return _implementation != null && _implementation.IsReady();
    }

    private void InitStats(IPlatformStats implementation)
    {
        try
        {
            // Captures the current synchronization context so the continuation runs on it. With no
            // current context this throws, and the catch only logs it.
            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Log.Debug("InitStats START");
            // The continuation logs the end whether the init gave Success or Failure.
            InitStatsAsync().ContinueWith(taskRes =>
            {
                Log.Debug("InitStats END");
            }, scheduler);
        }
        catch (Exception e)
        {
            Debug.LogError($"InitStats ERROR:{e}");
        }
    }

    private Task<AGStatsUpdateResult> InitStatsAsync()
    {
        ThreadLog.Debug("InitStatsAsync call");
        return Task.Run(async () =>
        {
            try
            {
                await _implementation.Init();
                ThreadLog.Debug("InitStatsAsync Success");
                return AGStatsUpdateResult.Success;
            }
            catch (Exception e)
            {
                ThreadLog.Error($"InitStatsAsync Exception - e:{e}");
                return AGStatsUpdateResult.Failure;
            }
        });
    }

    /// <summary>
    /// onComplete gets state unchanged and the result on the captured context. If setup throws
    /// synchronously, onComplete is called at once with Failure.
    /// </summary>
    public void UpdateStats<TState>(TState state, StatsData statsData, int? newValue, Action<TState, AGStatsUpdateResult> onComplete)
    {
        try
        {
            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Log.Debug($"UpdateStats statsData:{statsData}");
            UpdateStatsAsync(statsData, newValue).ContinueWith(taskRes =>
            {
                UpdateStatsContinuation(statsData, taskRes);
                // In the normal case Result does not block here, because the continuation runs
                // after completion and UpdateStatsAsync turns exceptions into Failure.
                onComplete?.Invoke(state, taskRes.Result);
            }, scheduler);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            onComplete?.Invoke(state, AGStatsUpdateResult.Failure);
        }
    }

    private void UpdateStatsContinuation(StatsData statsData, Task<AGStatsUpdateResult> task)
    {
        if (task.Exception != null)
        {
            Log.Error($"UpdateStatsContinuation Exception! statsData:{statsData} Exception:{task.Exception}");
        }
        if (task.Result == AGStatsUpdateResult.Failure)
        {
            Log.Error($"UpdateStatsContinuation FAILURE! statsData:{statsData}");
        }
        else
        {
            Log.Debug($"UpdateStatsContinuation SUCCESS! statsData:{statsData}");
        }
    }

    private Task<AGStatsUpdateResult> UpdateStatsAsync(StatsData statsData, int? newValue)
    {
        Log.Debug($"UpdateStatsAsync call statsData:{statsData}");
        return Task.Run(async () =>
        {
            try
            {
                // Readiness is checked first, so an update sent before the backend's Init finishes
                // fails instead of waiting.
                if (!_implementation.IsReady())
                {
                    throw new Exception("Implementation is not ready yet! Verify now!");
                }
                // Only ids listed in ValidStats may be sent. If no list is set, the lookup throws
                // and the catch returns Failure.
                if (!AGCore.Instance.VelteNixConfig.ValidStats.Contains(statsData.StatsId))
                {
                    throw new Exception($"Stats not in the list of the valid stats! StatsData:{statsData}");
                }
                await _implementation.UpdatePlayerStats(statsData, newValue);
                ThreadLog.Debug("UpdateStatsAsync Success");
                return AGStatsUpdateResult.Success;
            }
            catch (Exception e)
            {
                ThreadLog.Error($"UpdateStatsAsync Exception - e:{e}");
                return AGStatsUpdateResult.Failure;
            }
        });
    }
}
