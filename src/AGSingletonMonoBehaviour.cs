/*
 * Gives each MonoBehaviour type T one shared instance, found or created on first access and kept
 * across scene loads. Instance returns the cached object, else the first loaded T, else a new
 * GameObject with T attached, but returns null while AGCore is tearing down. Awake registers only
 * the first T to wake, renaming it and calling SingletonAwake. OnDestroy clears the cache only for
 * that registered object.
 */
using UnityEngine;

public class AGSingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T _instance;
	private static AGLog<AGSingletonMonoBehaviour<T>> Log = new AGLog<AGSingletonMonoBehaviour<T>>();

	public static T Instance
	{
		get
		{
			// Return the instance if it's already assigned
			if (_instance != null)
				return _instance;

			// This also finds inactive objects and loaded assets, so an existing disabled T is
			// reused before a new one is made.
			T[] instances = Resources.FindObjectsOfTypeAll<T>();//works for non runtime as well
			if (instances != null && instances.Length > 0)
			{
				_instance = instances[0];
				return _instance;
			}

			if (AGCore.IsDestroying)
			{
				Debug.LogWarning($"zzz [Warning] [AGSingleton-{typeof(T)}] Trying to access singleton during destruction lifecycle");
				return null;
			}

			GameObject go = new GameObject(SingletonName);
			ForceDontDestroy(go);
			// AddComponent runs Awake before _instance is assigned, so that Awake registers the
			// new T and calls SingletonAwake. This assignment then stores the same object.
			_instance = go.AddComponent<T>();
			return _instance;
		}
	}

	private static string SingletonName => "*" + typeof(T).Name + " (Singleton)";

	private static void ForceDontDestroy(GameObject go)
	{
		if (Application.isPlaying)
		{
			DontDestroyOnLoad(go);
		}
	}

	private void Awake()
	{
		gameObject.hideFlags = SingletonFlag();
		// A later T of the same type keeps its own object but is neither renamed nor given
		// SingletonAwake; only its hideFlags are set.
		if (!_instance)
		{
			_instance = this as T;
			_instance.gameObject.name = SingletonName;
			ForceDontDestroy(_instance.gameObject);
			SingletonAwake();
		}
	}

	protected virtual void SingletonAwake()
	{
		Log.Debug($"iii [AGSingleton-{typeof(T)}]  SingletonAwake {_instance?.GetHashCode()}");
	}

	protected virtual HideFlags SingletonFlag()
	{
		return HideFlags.None;
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDestroy()
	{
		Log.Debug($"iii [AGSingleton-{typeof(T)}] OnDestroy {_instance?.GetHashCode()}");
		if (_instance == this)
			_instance = null;
	}

}
