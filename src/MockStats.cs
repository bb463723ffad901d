/*
 * Acts as a stats backend by only logging what it would do. Init marks it ready from a thread-pool
 * task, and updates report Success for any stat and value.
 */
using System.Threading.Tasks;
using UnityEngine;

internal class MockStats : IPlatformStats
{
    private static readonly AGThreadLog<MockStats> ThreadLog = new AGThreadLog<MockStats>();

    private bool _isReady;
    public bool IsReady()
    {
        return _isReady;
    }

    public Task<AGStatsInitResult> Init()
    {
        return Task.Run(() =>
        {
            ThreadLog.Debug($"MOCK - Should init Stats");
            _isReady = true;
            return AGStatsInitResult.Success;
        });
    }

    public Task<AGStatsUpdateResult> UpdatePlayerStats(StatsData statsData, int? newValue)
    {
        return Task.Run(() =>
        {
            // Does not check readiness itself, so it succeeds even before Init; AGPlatformStats
            // checks readiness before calling.
            ThreadLog.Debug($"MOCK - Should update player stats:{statsData} newValue:{newValue}");
            return AGStatsUpdateResult.Success;
        });
    }
}
