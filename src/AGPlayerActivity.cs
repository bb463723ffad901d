/*
 * Player activity singleton whose Init only logs and whose idle-state start and stop calls do
 * nothing with their argument.
 */
using UnityEngine;
using Unity.Profiling;

public class AGPlayerActivity : AGSingletonMonoBehaviour<AGPlayerActivity>
{

	private static readonly AGLog<AGPlayerActivity> Log = new AGLog<AGPlayerActivity>();
	public void Init()
	{
		Log.Debug("Init");
	}

	public void StartExpectedPlayerIdleState(long microseconds)
	{
		//No op
	}
	public void StopExpectedPlayerIdleState()
	{
		//No op
	}
}
