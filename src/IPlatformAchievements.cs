/*
 * Result enums for achievement calls, each with Failure at zero as its default, and the backend
 * contract: a readiness check, an async init and an async unlock.
 */
using System.Threading.Tasks;
using UnityEngine;

public enum AGAchievementInitResult : int
{
    Failure,
    Success
}

public enum AGAchievementUnlockResult : int
{
    Failure,
    Success
}

public enum AGAchivementTakeScreenshot : int
{
    Failure,
    Success
}

interface IPlatformAchievements
{
    bool IsReady();
    Task<AGAchievementInitResult> Init();
    Task<AGAchievementUnlockResult> UnlockAchievement(AchievementData achievementData);
}
