/*
 * Stats backend contract used by AGPlatformStats. Failure is zero in each enum, so it is their
 * default.
 */
using System.Threading.Tasks;
using UnityEngine;

public enum AGStatsInitResult
{
    Failure,
    Success
}
public enum AGStatsUpdateResult
{
    Failure,
    Success
}


interface IPlatformStats
{
    bool IsReady();
    Task<AGStatsInitResult> Init();
    Task<AGStatsUpdateResult> UpdatePlayerStats(StatsData statsData, int? newValue);
}
