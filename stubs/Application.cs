// Stand-in for the Unity engine's application, logging, settings and math: not Unity, only a plain
// replacement with the members that the library calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static bool _quitting;

        public static bool isPlaying { get; private set; }

        public static bool isEditor { get; set; }

        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "AGLib");

        public static string dataPath { get; set; } = AppContext.BaseDirectory;

        internal static void Start()
        {
            _quitting = false;
            isPlaying = true;
        }

        /// <summary>
        /// Once a session: OnApplicationQuit to every behaviour, then every object destroyed.
        /// </summary>
        public static void Quit()
        {
            // Here the whole quit, OnApplicationQuit and the destruction of every object, runs
            // inside this call even when isEditor is set, whereas Unity ignores Application.Quit
            // in the editor.
            if (!isPlaying || _quitting)
            {
                return;
            }
            _quitting = true;
            Engine.SendToAll("OnApplicationQuit", false);
            foreach (var go in Object.FindAll<GameObject>())
            {
                Object.Destroy(go);
            }
            isPlaying = false;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void Log(object message, Object context)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message, Object context)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message, Object context)
        {
            Console.WriteLine(message);
        }
    }

    public static class QualitySettings
    {
        public static string[] names { get; } = { "Low", "Medium", "High" };

        public static int vSyncCount { get; set; } = 1;

        public static int GetQualityLevel()
        {
            // Always gives 2, the index of High, in this stub, while Unity returns the current
            // level, which QualitySettings.SetQualityLevel can change.
            return names.Length - 1;
        }
    }

    /// <summary>
    /// Kept in memory only.
    /// </summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is float f ? f : defaultValue;
        }

        public static string GetString(string key, string defaultValue)
        {
            return Values.TryGetValue(key, out var value) && value is string s ? s : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void DeleteAll()
        {
            Values.Clear();
        }

        /// <summary>
        /// Writes nothing here, unlike Unity, which stores the prefs on disk.
        /// </summary>
        public static void Save()
        {
        }
    }

    public static class Random
    {
        /// <summary>
        /// The upper bound is left out.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive)
        {
            return System.Random.Shared.Next(minInclusive, maxExclusive);
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f)
        {
            return MathF.Sqrt(f);
        }

        public static float Pow(float f, float p)
        {
            return MathF.Pow(f, p);
        }
    }
}
