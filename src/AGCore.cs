/*
 * Runs the library's one-time setup and its ordered shutdown. Init stores the config, logs the
 * quality settings, starts the platform manager and queues player-prefs setup for the platform
 * manager's first Update. RequestQuit, also reached from OnApplicationQuit, raises OnRequestQuit
 * with a completion callback and calls Application.Quit only after that callback has been called
 * once per subscriber. IsDestroying is static, so it is cleared at subsystem registration, before
 * any scene loads, and a value from an earlier play session does not carry over.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

public class AGCore : AGSingletonMonoBehaviour<AGCore>
{
    internal VelteNixConfig VelteNixConfig;
    
    private bool _initiated = false;

    private static readonly AGLog<AGCore> Log = new AGLog<AGCore>();
    /// <summary>
    /// Static switch read by every AGLog.Debug call, so it turns debug output on or off for all
    /// library types at once; it is false unless set.
    /// </summary>
    public static bool LogDebug = false;

    [RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.SubsystemRegistration)]
    static void ResetBaseData()
    {
        AGCore.IsDestroying = false;
    }

    public void Init(VelteNixConfig config)
    {
        // A second Init only warns and returns, so the first config stays in place.
        if(_initiated)
        {
            Log.Warning("AGCore has already been initiated. Will skip this call.");
            return;
        }
        _initiated = true;
        
        VelteNixConfig = config;
        Log.Debug("################################## Init AG Lib:");
        Log.Debug($"################################## Quality Settings Level:{QualitySettings.GetQualityLevel()}");
        // The current quality level is used as an index into the quality names, giving the name of
        // the active level.
        Log.Debug("################################## Quality Settings Name:" + QualitySettings.names[QualitySettings.GetQualityLevel()]);
        Log.Debug($"################################## Vsync:{QualitySettings.vSyncCount}");
        Log.Debug($"################################## SaveDataSize:{VelteNixConfig.SaveDataSize}");

        // Init dependents
        AGPlatformManager.Instance.Init();
        // Deferred because AGPlatformManager runs its queued actions on its first Update, after
        // its own Init has started the persistency service that player-prefs loading reads from.
        AGPlatformManager.Instance.RegisterDelayedSetupActions(() => AGPlayerPrefs.Init(this));
    }

    public bool Initiated()
    {
        return _initiated;
    }

    public bool IsQuitting { get; private set; }
    public static bool IsDestroying { get; private set; }

    public void RequestQuit()
    {
        // Repeat requests return here, so subscribers are notified at most once per run.
        if (IsQuitting)
        {
            return;
        }
        IsQuitting = true;
        
        Log.Info("RequestQuit");

        NotifyAndWait();
    }

    public delegate void RequestQuitDelegate(Action onFinished);
    public event RequestQuitDelegate OnRequestQuit;

    /// <summary>
    /// Notifies once per OnRequestQuit callback.
    /// </summary>
    private async void NotifyAndWait()
    {
        Log.Debug("OnRequestQuit START");

        if (OnRequestQuit != null)
        {
            Log.Debug("OnRequestQuit TASKS START");

            // The subscriber count is taken before invoking. The wait ends when the callback has
            // been called that many times: a subscriber that never calls it keeps the loop
            // waiting, and one that calls it twice counts twice.
            var totalQuitTasks = OnRequestQuit.GetInvocationList().Length;
            var count = 0;
            
            Log.Debug($"OnRequestQuit Task Count:{totalQuitTasks}");
            
            OnRequestQuit?.Invoke(() =>
            {
                // For each OnRequestQuit callbacks, write in log:
                count++;
                Log.Debug($"OnRequestQuit finished {count}/{totalQuitTasks} tasks");
            });

            // Wait until all callbacks was processed, checking again each time the caller's context
            // runs, so the quit waits for subscribers that finish later without blocking the frame.
            while (count < totalQuitTasks) { await Task.Yield(); }
            
            Log.Debug("OnRequestQuit TASKS END");
        }

        Log.Info("OnRequestQuit END. Will Quit");
        Application.Quit();
    }
    
    private void OnApplicationQuit()
    {
        // Application.Quit, called at the end of NotifyAndWait, raises OnApplicationQuit again;
        // this guard stops that from starting a second notification round.
        if (IsQuitting)
        {
            return;
        }
        Log.Debug("OnApplicationQuit");
        RequestQuit();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        IsDestroying = true;
    }
}
