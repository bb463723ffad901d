/*
 * Declares what a platform save backend offers. Each file operation comes in a blocking form that
 * returns a result enum, often paired with a value, and a callback form whose callback's first
 * parameter has the type of the caller's state argument. Loads and mounts have a third outcome
 * beside Success and Failure.
 */
using System;
using System.Collections.Generic;

public interface IAGPlatformPersistency
{
    PersistencyConfig GetConfig();
    /// <summary>
    /// Game settings are saved and loaded as a whole, as one string-keyed dictionary.
    /// </summary>
    AGSaveResult SaveGameSettingsSync(Dictionary<string, object> allData);
    (AGLoadResult, Dictionary<string, object>) LoadGameSettingsSync();
    bool IsBusy();
    (AGExistsResult, bool) ExistsSync(string fileName);
    void Exists<TState>(TState state, string fileName, Action<TState, AGExistsResult, bool> onComplete);
    (AGGetFilesResult, int) GetFilesSync(string[] files);
    void GetFiles<TState>(TState state, string[] files, Action<TState, AGGetFilesResult, int> onComplete);
    AGSaveResult SaveSync(string fileName, SaveMetaData saveMetaData, byte[] saveData);
    void Save<TState>(TState state, string fileName, SaveMetaData saveMetaData, byte[] saveData, Action<TState, AGSaveResult> onComplete);
    (AGLoadResult, T) LoadSync<T>(string fileName);
    void Load<TState, T>(TState state, string fileName, Action<TState, AGLoadResult, T> onComplete);
    AGDeleteResult DeleteSync(string fileName);
    void Delete<TState>(TState state, string fileName, Action<TState, AGDeleteResult> onComplete);
}

public enum AGExistsResult
{
    Success,
    Failure
}

public enum AGGetFilesResult
{
    Success,
    Failure
}

public enum AGLoadResult
{
    Success,
    /// <summary>
    /// This is a third outcome beside Success and Failure, and GenericPersistency.Load never
    /// returns it.
    /// </summary>
    CorruptedFileDeleted,
    Failure
}

public enum AGSaveResult
{
    Success, Failure
}
public enum AGDeleteResult
{
    Success, Failure
}
public enum AGMountResult
{
    Success, Read_CorruptedFileDeleted, Failure
}
public enum AGUnMountResult
{
    Success, Failure
}
public enum AGCreateDirResult
{
    Success, Failure
}
