/*
 * Offers a PlayerPrefs-style key store. In the editor every call goes to Unity's PlayerPrefs.
 * Elsewhere values are kept in `_dataDic`, which Init loads from platform persistency. Setters and
 * deletes change only this dictionary until Save, DeleteAll or the quit hook writes it back.
 * Outside the editor, Init must run before any other call, because the dictionary is null until
 * loaded. The game-settings text file under Application.dataPath is read and written directly in
 * every environment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public static class AGPlayerPrefs
{
    private static Dictionary<string, object> _dataDic;

    public const string OnyGameSettingsTextFileName = "AGGameSettings.ini";

    public static readonly SaveMetaData AllGameSettingsBinarySlotMetaData = new SaveMetaData { Title = "Game Settings" };
    public const string AllGameSettingsBinarySlotName = "AGReservedGameSettings";
    private const string GameSettingsKey = "AGReservedGameSettings";

    internal static void Init(AGCore agCore)
    {
        // Subscribing here makes the settings save part of the quit sequence that AGCore waits on.
        agCore.OnRequestQuit += SaveBeforeQuit;
        LoadPrefsData();
    }

    public static void LoadPrefsData() 
    {
        if (Application.isEditor)
        {
            return;
        }

        var loadGameSettingsSync = AGPlatformManager.Instance.Persistency.LoadGameSettingsSync();
        // A failed load, or a successful load that returns null, starts from an empty dictionary.
        _dataDic = loadGameSettingsSync.Item1 == AGLoadResult.Success && loadGameSettingsSync.Item2 != null ? loadGameSettingsSync.Item2 : new Dictionary<string, object>();
    }

    private static void SaveBeforeQuit(System.Action onFinished)
    {
        if (Application.isEditor)
        {
            PlayerPrefs.Save();
            // The callback is called once, synchronously, which advances the counter AGCore waits
            // on.
            onFinished();
            return;
        }

        Save();
        onFinished();
    }

    public static void DeleteAll()
    {
        if (Application.isEditor)
        {
            PlayerPrefs.DeleteAll();
            return;
        }

        _dataDic.Clear();
        // Clearing is followed by an immediate save, unlike DeleteKey.
        Save();
    }

    public static void DeleteKey(string key)
    {
        if (Application.isEditor)
        {
            PlayerPrefs.DeleteKey(key);
            return;
        }

        // Removed only from memory. Persistent storage keeps the key until the next Save.
        _dataDic.Remove(key);
    }

    public static float GetFloat(string key)
    {
        return GetFloat(key, 0f);
    }

    public static float GetFloat(string key, float defaultValue)
    {
        if (Application.isEditor)
        {
            return PlayerPrefs.GetFloat(key, defaultValue);
        }

        // The cast unboxes, so the stored value must be a float. A value stored as an int throws
        // an InvalidCastException here instead of converting.
        return _dataDic.TryGetValue(key, out var data) ? (float)data : defaultValue;
    }

    public static int GetInt(string key)
    {
        return GetInt(key, 0);
    }

    public static int GetInt(string key, int defaultValue)
    {
        if (Application.isEditor)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        // Same unboxing rule as GetFloat: only a stored int can be read back here.
        return _dataDic.TryGetValue(key, out var data) ? (int)data : defaultValue;
    }

    public static string GetString(string key)
    {
        return GetString(key, "");
    }

    public static string GetString(string key, string defaultValue)
    {
        if (Application.isEditor)
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        return _dataDic.TryGetValue(key, out var data) ? (string)data : defaultValue;
    }

    public static bool HasKey(string key)
    {
        if (Application.isEditor)
        {
            return PlayerPrefs.HasKey(key);
        }

        return _dataDic.ContainsKey(key);
    }

    /// <summary>
    /// Save all prefs data.
    /// </summary>
    public static void Save()
    {
        if (Application.isEditor)
        {
            PlayerPrefs.Save();
            return;
        }

        // Writes the whole dictionary synchronously.
        AGPlatformManager.Instance.Persistency.SaveGameSettingsSync(_dataDic);
    }

    public static void SetFloat(string key, float value)
    {
        if (Application.isEditor)
        {
            PlayerPrefs.SetFloat(key, value);
            return;
        }

        _dataDic[key] = value;
    }

    public static void SetInt(string key, int value)
    {
        if (Application.isEditor)
        {
            PlayerPrefs.SetInt(key, value);
            return;
        }

        _dataDic[key] = value;
    }

    public static void SetString(string key, string value)
    {
        if (Application.isEditor)
        {
            PlayerPrefs.SetString(key, value);
            return;
        }

        _dataDic[key] = value;
    }

    public static bool HasGameSettings()
    {
        return File.Exists(Path.Combine(Application.dataPath, OnyGameSettingsTextFileName));
    }

    public static void SetGameSettings(List<string> allLines)
    {
        File.WriteAllLines(Path.Combine(Application.dataPath, OnyGameSettingsTextFileName), allLines);
    }

    public static List<string> GetGameSettings()
    {
        return File.ReadAllLines(Path.Combine(Application.dataPath, OnyGameSettingsTextFileName)).ToList();
    }
}
