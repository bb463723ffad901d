/*
 * Logs the name of each lifecycle callback as Unity calls it (Awake, OnEnable, OnDisable,
 * OnDestroy), so the log shows their order for one object.
 */
using UnityEngine;
using System.Reflection;

public class AGTestMonoBehaviourEvents : MonoBehaviour
{

	private static readonly AGLog<AGTestMonoBehaviourEvents> Log = new AGLog<AGTestMonoBehaviourEvents>();
	#region Events

	private void Awake()
	{
		// Logs an empty message when the current method cannot be resolved.
		Log.Info(MethodBase.GetCurrentMethod()?.Name ?? "");
	}

	private void OnEnable()
	{
		Log.Info(MethodBase.GetCurrentMethod()?.Name ?? "");
	}

	private void OnDisable()
	{
		Log.Info(MethodBase.GetCurrentMethod()?.Name ?? "");
	}

	private void OnDestroy()
	{
		Log.Info(MethodBase.GetCurrentMethod()?.Name ?? "");
	}
	#endregion
}
