/*
 * Starts the platform services and exposes them as properties. On its first Update it runs the
 * setup actions other code has queued, then marks itself ready. On each frame it rebroadcasts
 * Update and LateUpdate as events that other code can subscribe to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AGPlatformManager : AGSingletonMonoBehaviour<AGPlatformManager>
{
    private static readonly AGLog<AGPlatformManager> Log = new AGLog<AGPlatformManager>();
    public const string IgnoreFileNamePrefix = "agIgnore";
    
    [SerializeField] 
    private AGThreadLogManager _ThreadLog;
    
    [SerializeField] 
    private AGThreadLogManager ThreadLogManager;
    
    /// <summary>
    /// These properties read each service's singleton on every access and keep no reference of
    /// their own.
    /// </summary>
    public IAGPlatformPersistency Persistency => AGPlatformPersistency.Instance;
    
    private IPlatform _platform;
    public AGPlatformAchievements Achievements => AGPlatformAchievements.Instance;
    public AGPlayerActivity PlayerActivity => AGPlayerActivity.Instance;
    public AGPlatformStats PlayerStats => AGPlatformStats.Instance;
    public AGInputSystem Input => AGInputSystem.Instance;

    private bool _isReady;
    private readonly Queue<Action> _delayedSetupActions = new Queue<Action>();

    public delegate void AGPlatformUpdate();
    public event AGPlatformUpdate OnAgPlatformUpdate;

    public delegate void AGPlatformLateUpdate();
    public event AGPlatformLateUpdate OnAgPlatformLateUpdate;
    /// <summary>
    /// Also waits for achievements, whose asynchronous start-up can finish after the delayed
    /// actions have run.
    /// </summary>
    public bool IsReady => _isReady && Achievements.IsReady();

    public void Init()
    {
        Log.Debug("################################## AGPlatformManager:");
        
        AGPlatformPersistency.Instance.Init();
        AGInputSystem.Instance.Init();
        AGPlayerActivity.Instance.Init();
        AGPlatformAchievements.Instance.Init();
        AGPlatformStats.Instance.Init();
        
        // The thread log manager is fetched and started last, after the other services' Init
        // calls.
        ThreadLogManager = AGThreadLogManager.Instance;
        ThreadLogManager.Init();
    }

    public void Update()
    {
        if (!_isReady)
        {
            Log.Debug("DelayedSetupActions START");
            
            // Actions run in registration order during the first Update, each taken off the queue
            // before it runs, so one that throws is not run again and the rest run next frame.
            while (_delayedSetupActions.Count > 0)
            {
                _delayedSetupActions.Dequeue()();
            }
            
            // Set once the queue is empty. The loop runs only while not ready, so actions
            // registered after this point stay queued and never run.
            _isReady = true;
            
            Log.Info("DelayedSetupActions END");
        }

        // Raised every frame after the readiness check, so on the first frame subscribers run
        // after the delayed setup.
        OnAgPlatformUpdate?.Invoke();
    }

    public void LateUpdate()
    {
        OnAgPlatformLateUpdate?.Invoke();
    }

    public void RegisterDelayedSetupActions(Action action)
    {
        _delayedSetupActions.Enqueue(action);
    }
}
