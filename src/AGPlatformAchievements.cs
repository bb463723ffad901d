using System;
using System.Threading.Tasks;
using UnityEngine;

public readonly struct AchievementData
{
    public override string ToString()
    {
        return $"{base.ToString()} AchievementId:{AchievementId} StadiaAchievementId:{StadiaAchievementId} Ps4AchievementId:{Ps4AchievementId}";
    }

    public readonly string AchievementId;
    public readonly long StadiaAchievementId;
    public readonly int Ps4AchievementId;

    public AchievementData(string achievementId, long stadiaAchievementId = -1, int ps4AchievementId = -1)
    {
        AchievementId = achievementId;
        StadiaAchievementId = stadiaAchievementId;
        Ps4AchievementId = ps4AchievementId;
    }
}

public class AGPlatformAchievements : AGSingletonMonoBehaviour<AGPlatformAchievements>
{
    private static readonly AGLog<AGPlatformAchievements> Log = new AGLog<AGPlatformAchievements>();
    private static readonly AGThreadLog<AGPlatformAchievements> ThreadLog = new AGThreadLog<AGPlatformAchievements>();

    private IPlatformAchievements _achievementsImplementation;

    IPlatformAchievements GetAchievementsImplementation()
    {
        return
#if UNITY_PS4
            new PS4_Achievements();
#elif UNITY_GAMECORE
            new GameCore_Achievements();
#elif UNITY_STADIA
            new Stadia_Achievements();
#else
            new MockAchievements();
#endif
    }

    protected override void SingletonAwake()
    {
        base.SingletonAwake();
        if (_achievementsImplementation == null)
        {
            _achievementsImplementation = GetAchievementsImplementation();
            InitAchievements(_achievementsImplementation);
        }
    }

    public void Init()
    {
        Log.Debug($"################################## {GetType().Name}");
    }

    internal bool IsReady()
    {
        return _achievementsImplementation != null && _achievementsImplementation.IsReady();
    }

    void InitAchievements(IPlatformAchievements achievementsImplementation)
    {
        try
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Log.Debug("InitAchievements START");
            InitAchievementsAsync().ContinueWith(taskRes =>
            {
                Log.Debug("InitAchievements END");
            }, scheduler);
        }
        catch (Exception e)
        {
            Debug.LogError($"InitAchievements ERROR:{e}");
        }
    }

    Task<AGAchievementUnlockResult> InitAchievementsAsync()
    {
        ThreadLog.Debug("InitAchievementsAsync call");
        return Task.Run(async () =>
        {
            try
            {
                await _achievementsImplementation.Init();
                ThreadLog.Debug("InitAchievementsAsync Success");
                return AGAchievementUnlockResult.Success;
            }
            catch (Exception e)
            {
                ThreadLog.Error($"InitAchievementsAsync Exception - e:{e}");
                return AGAchievementUnlockResult.Failure;
            }
        });
    }
    
    public void UnlockAchievement<TState>(TState state, AchievementData achievementData, Action<TState, AGAchievementUnlockResult> onComplete)
    {
        try
        {
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            Log.Debug($"UnlockAchievement achievementData:{achievementData}");
            UnlockAchievementAsync(achievementData).ContinueWith(taskRes =>
            {
                UnlockAchievementContinuation(achievementData, taskRes);
                onComplete?.Invoke(state, taskRes.Result);
            }, scheduler);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            onComplete?.Invoke(state, AGAchievementUnlockResult.Failure);
        }
    }

    void UnlockAchievementContinuation(AchievementData achievementData, Task<AGAchievementUnlockResult> task)
    {
        if (task.Exception != null)
        {
            Log.Error($"UnlockAchievementContinuation Exception! achievementData:{achievementData} Exception:{task.Exception}");
        }
        
        if (task.Result == AGAchievementUnlockResult.Failure)
        {
            Log.Error($"UnlockAchievementContinuation FAILURE! achievementData:{achievementData}");
            return;
        }

        Log.Debug($"UnlockAchievementContinuation SUCCESS! achievementData:{achievementData}");
    }

    Task<AGAchievementUnlockResult> UnlockAchievementAsync(AchievementData achievementData)
    {
        Log.Debug($"UnlockAchievementAsync call achievementData:{achievementData}");
        return Task.Run(async () =>
        {
            try
            {
                if (!_achievementsImplementation.IsReady())
                {
                    throw new Exception("Implementation is not ready yet! Verify now!");
                }
                await _achievementsImplementation.UnlockAchievement(achievementData);
                ThreadLog.Debug("UnlockAchievementAsync Success");
                return AGAchievementUnlockResult.Success;
            }
            catch (Exception e)
            {
                ThreadLog.Error($"UnlockAchievementAsync Exception - e:{e}");
                return AGAchievementUnlockResult.Failure;
            }
        });
    }
}

internal class MockAchievements : IPlatformAchievements
{
    private static readonly AGThreadLog<MockAchievements> ThreadLog = new AGThreadLog<MockAchievements>();

    private bool _isReady;

    public bool IsReady()
    {
        return _isReady;
    }

    public Task<AGAchievementInitResult> Init()
    {
        return Task.Run(() =>
        {
            ThreadLog.Debug($"MOCK - Should init Achievements");
            _isReady = true;
            return AGAchievementInitResult.Success;
        });
    }

    public Task<AGAchievementUnlockResult> UnlockAchievement(AchievementData achievementData)
    {
        return Task.Run(() =>
        {
            ThreadLog.Info($"MOCK - Should unlock achievement:{achievementData}");
            return AGAchievementUnlockResult.Success;
        });
    }
}
