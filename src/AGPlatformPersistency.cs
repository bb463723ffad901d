/*
 * Exposes save, load, delete, exists and file-count operations over an AbstractAGPersistency
 * backend created in SingletonAwake, each in a blocking Sync form and a callback form. Both forms
 * run the backend call through Task.Run inside an internal async method that turns any exception,
 * including a file-name rule violation, into a Failure result. Save and delete hold the
 * ReaderWriterLockSlim write lock and load holds its read lock from before the backend call until
 * the matching continuation method, which logs the outcome and releases the lock; Exists and
 * GetFiles take no lock. Callback forms other than Exists schedule their continuation on the
 * synchronization context captured at call time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using UnityEngine;

using System.Collections.Generic;

internal class AGPlatformPersistency : AGSingletonMonoBehaviour<AGPlatformPersistency>, IAGPlatformPersistency
{
    static readonly AGLog<AGPlatformPersistency> NoThreadLog = new AGLog<AGPlatformPersistency>();
    static readonly AGThreadLog<AGPlatformPersistency> Log = new AGThreadLog<AGPlatformPersistency>();

    ////////////
    // Attributes
    ////////////

    readonly ReaderWriterLockSlim ReadWriteLock = new ReaderWriterLockSlim();
    /// <summary>
    /// Backend for every operation; created and initialized once in SingletonAwake and
    /// deinitialized in OnDestroy.
    /// </summary>
    AbstractAGPersistency Persistency;

    public PersistencyConfig GetConfig()
    {
        return Persistency.Config;
    }

    AbstractAGPersistency GetPersistency()
    {
        // Always the generic backend here.
        return new GenericPersistency();
    }

    ////////////
    // Lifecycle methods
    ////////////

    protected override void SingletonAwake()
    {
        base.SingletonAwake();

        // The null check keeps a repeated SingletonAwake from replacing and re-initializing an
        // existing backend.
        if (Persistency == null)
        {
            this.Persistency = GetPersistency();
            this.Persistency.Init();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Persistency.DeInit();
    }

    public void Init()
    {
        NoThreadLog.Debug("################################## AGPlatformPersistency");
    }

    ////////////
    // IAGPersistency Methods
    ////////////

    public bool IsBusy()
    {
        // ReaderWriterLockSlim reports IsWriteLockHeld and IsReadLockHeld for the calling thread
        // only, so this is true only when the current thread is itself inside a save, load or
        // delete that has not yet reached its continuation.
        return ReadWriteLock.IsWriteLockHeld || ReadWriteLock.IsReadLockHeld;
    }

    public (AGExistsResult, bool) ExistsSync(string fileName)
    {
        // Task.Run unwraps the async delegate from ExistsFcn, and Wait blocks the caller until the
        // backend answers; no persistency lock is taken.
        var t = Task.Run(ExistsFcn(fileName));
        t.Wait();
        return t.Result;
    }

    public void Exists<TState>(TState state, string fileName, Action<TState, AGExistsResult, bool> callback)
    {
        NoThreadLog.Debug(string.Concat("Exists ", fileName));
        var t = Task.Run(ExistsFcn(fileName));
        // No scheduler is passed, so ContinueWith uses TaskScheduler.Current, which outside a task
        // is the thread pool; the callback therefore does not run on the caller's context.
        t.ContinueWith((task) =>
        {
            callback?.Invoke(state, task.Result.Item1, task.Result.Item2);
        });
    }

    Func<Task<(AGExistsResult, bool)>> ExistsFcn(string fileName)
    {
        // Returns a factory rather than a task so each Task.Run call starts a fresh check; a name
        // over the length limit or any backend exception yields (Failure, false).
        return async () =>
            {
                try
                {
                    PlatformRulesCheckFileName(fileName);
                    return await Persistency.ExistsAsync(fileName);
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("ExistsFcn Exception - e:{0}", e));
                    return (AGExistsResult.Failure, false);
                }
            };
    }

    public (AGGetFilesResult, int) GetFilesSync(string[] files)
    {
        NoThreadLog.Debug(string.Format("GetFilesSync2 fileName:{0}", files));
        var t = Task.Run(async () => await GetFilesAsync(files));
        t.Wait();

        // Runs on the blocking thread after Wait and only logs the outcome.
        GetFilesContinuation(files, t);

        return t.Result;
    }
    public void GetFiles<TState>(TState state, string[] files, Action<TState, AGGetFilesResult, int> onComplete)
    {
        try
        {
            // Throws when there is no current SynchronizationContext, which sends the call to the
            // catch and reports Failure with 0 files.
            var completionScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            NoThreadLog.Debug(string.Format("GetFiles state:{0} maximumFiles:{1}", state, files.Length));
            var t = GetFilesAsync(files);
            t.ContinueWith((task) =>
            {
                GetFilesContinuation(files, task);
                onComplete?.Invoke(state, task.Result.Item1, task.Result.Item2);
            }, completionScheduler);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            onComplete?.Invoke(state, AGGetFilesResult.Failure, 0);
        }
    }

    internal Task<(AGGetFilesResult, int)> GetFilesAsync(string[] files)
    {
        Log.Debug(string.Format("GetFilesAsync call maximumFiles:{0}", files.Length));
        return Task.Run(async () =>
        {
            try {
                Log.Debug(string.Format("GetFilesAsync START - call maximumFiles:{0}", files.Length));
                var t = await Persistency.GetFilesTask(files);
                // A backend Failure is turned into an exception so it goes through the same catch;
                // for example a backend result of (Failure, 3) is reported as (Failure, 0), while
                // any other backend status is reported as Success with the backend's count.
                if (t.Item1 == AGGetFilesResult.Failure) {
                    throw new Exception(string.Format("GetFilesAsync Exception! maximumFiles:{0}", files.Length));
                }
                Log.Debug(string.Format("GetFilesAsync END - call maximumFiles:{0} found:{1}", files.Length, t.Item2));
                return (AGGetFilesResult.Success, t.Item2);
            } catch (Exception e) {
                Log.Error(string.Format("GetFilesAsync Exception - e:{0}", e));
                return (AGGetFilesResult.Failure, 0);
            }
        });
    }

    /// <summary>
    /// Only logs; the Task.Run lambdas catch their own exceptions, so the result value decides
    /// which message is written.
    /// </summary>
    void GetFilesContinuation(string[] files, Task<(AGGetFilesResult, int)> task)
    {
        if (task.Exception != null)
        {
            NoThreadLog.Error(
                string.Format("GetFilesContinuation Exception! [maximumFiles:{0}] Exception:{1}", files.Length, task.Exception));
        }
        if (task.Result.Item1 == AGGetFilesResult.Failure)
        {
            NoThreadLog.Error(
                string.Format("GetFilesContinuation FAILURE! [maximumFiles:{0}]", files.Length));
        }
        else
        {
            NoThreadLog.Debug(
                string.Format("GetFilesContinuation SUCCESS! [maximumFiles:{0} foundFiles:{1}]", files.Length, task.Result.Item2));
        }
    }

    public AGSaveResult SaveSync(string fileName, SaveMetaData saveMetaData, byte[] saveData)
    {
        NoThreadLog.Debug(
            string.Format("SaveSync fileName:{0} saveSize:{1} EnterWriteLock", fileName, saveData.Length));
        CheckSaveMetaData(fileName, saveMetaData);
        // Entered here and released by SaveContinuation after PostSave, so PreSave and PostSave
        // bracket the backend save inside the write lock.
        this.ReadWriteLock.EnterWriteLock();
        Persistency.PreSave();
        var t = Task.Run(async () => await SaveAsync(fileName, saveMetaData, saveData));
        // Wait blocks the calling thread while SaveAsync runs, so SaveContinuation exits the write
        // lock on the same thread that entered it, as ReaderWriterLockSlim requires.
        t.Wait();

        SaveContinuation(fileName, t);

        return t.Result;
    }

    public void Save<TState>(TState state, string fileName, SaveMetaData saveMetaData, byte[] saveData, Action<TState, AGSaveResult> onComplete)
    {
        try
        {
            var completionScheduler = TaskScheduler.FromCurrentSynchronizationContext();

            NoThreadLog.Debug(
                string.Format("Save state:{0} fileName:{1} saveSize:{2} EnterWriteLock", state, fileName, saveData.Length));
            CheckSaveMetaData(fileName, saveMetaData);
            this.ReadWriteLock.EnterWriteLock();
            Persistency.PreSave();
            // The continuation runs on the captured context, so with a single-threaded context
            // such as Unity's main thread, SaveContinuation releases the write lock on the thread
            // that took it.
            SaveAsync(fileName, saveMetaData, saveData).ContinueWith(saveTaskRes =>
            {
                SaveContinuation(fileName, saveTaskRes);
                onComplete?.Invoke(state, saveTaskRes.Result);
            },  completionScheduler);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            onComplete?.Invoke(state, AGSaveResult.Failure);
        }
    }

    /// <summary>
    /// Must run once for each EnterWriteLock in SaveSync or Save, since it is the only place in
    /// this class that calls PostSave and ExitWriteLock.
    /// </summary>
    void SaveContinuation(string fileName, Task<AGSaveResult> task)
    {
        if (task.Exception != null)
        {
            NoThreadLog.Error(
                string.Format("SaveContinuation Exception! [Slot:{0}] Exception:{1}", fileName, task.Exception));
        }
        if (task.Result == AGSaveResult.Failure)
        {
            NoThreadLog.Error(
                "SaveContinuation FAILURE! [Slot:" + fileName + "]");
        }
        else
        {
            NoThreadLog.Debug(
                "SaveContinuation SUCCESS! [Slot:" + fileName + "]");
        }
        Persistency.PostSave();
        NoThreadLog.Debug(
            "SaveContinuation ExitWriteLock! [Slot:" + fileName + "]");
        this.ReadWriteLock.ExitWriteLock();
    }

    void CheckSaveMetaData(string fileName, SaveMetaData saveMetaData)
    {
        // These checks run before the write lock is taken, so they throw to the caller instead of
        // returning Failure and leave the lock free.
        if (string.IsNullOrEmpty(saveMetaData.Title))
        {
            throw new ArgumentException("saveMetaData must have a valid Title. Title:" + saveMetaData.Title);
        }
        // A save that uses the settings slot's title under any other file name is rejected; only
        // the AGPlayerPrefs settings slot may carry that title.
        if (saveMetaData.Title == AGPlayerPrefs.AllGameSettingsBinarySlotMetaData.Title && fileName != AGPlayerPrefs.AllGameSettingsBinarySlotName)
        {
            throw new ArgumentException("saveMetaData.Title:" + saveMetaData.Title + " is reserved to AGPlayerPrefs. Check AGPlayerPrefs.AllGameSettingsBinarySlotMetaData. You probably should be using all settings within AGPlayerPrefs aPI, and not saving by yourself");
        }
    }

    internal Task<AGSaveResult> SaveAsync(string fileName, SaveMetaData saveMetaData, byte[] saveData)
    {
        Log.Debug("SaveAsync call fileName:" + fileName);
        return Task.Run(
            async () =>
            {
                try
                {
                    PlatformRulesCheckFileName(fileName);
                    bool completed = false;
                    bool dirExists = false;
                    // The directory check is callback-based, so the task yields in a loop until
                    // the callback sets completed, then creates the data directory if it is
                    // missing; a failed creation throws and becomes a Failure result.
                    Persistency.ExistsDirAsync(Persistency.Config.DataPath, (r) =>
                    {
                        dirExists = r;
                        completed = true;
                    });
                    while (!completed)
                    {
                        await Task.Yield();
                    }
                    if (!dirExists) {
                        if (await Persistency.CreateDirTask(Persistency.Config.DataPath) == AGCreateDirResult.Failure) {
                            throw new Exception("SaveAsync Exception! Create folder failed! Path:" + Persistency.Config.DataPath);
                        }
                    }

                    Log.Debug("SaveAsync START - call fileName:" + fileName);
                    var saveResult = await Persistency.Save(fileName, saveMetaData, saveData);
                    Log.Debug("SaveAsync END - call fileName:" + fileName);

                    return saveResult;
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("SaveAsync Exception - e:{0}", e));
                    return AGSaveResult.Failure;
                }
            }
        );
    }

    public (AGLoadResult, T) LoadSync<T>(string fileName)
    {
        NoThreadLog.Debug(
            "LoadSync fileName:" + fileName + " EnterReadLock");
        // Read lock: loads may overlap each other but not a save or delete; it is released in
        // LoadContinuation.
        this.ReadWriteLock.EnterReadLock();
        var t = Task.Run(async () => await this.LoadAsync<T>(fileName));
        t.Wait();

        this.LoadContinuation(fileName, t);

        return t.Result;
    }

    public void Load<TState, T>(TState state, string fileName, Action<TState, AGLoadResult, T> onComplete)
    {
        try
        {
            var completionScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            NoThreadLog.Debug(
                string.Format("Load state:{0} fileName:{1} EnterReadLock", state, fileName));
            this.ReadWriteLock.EnterReadLock();
            this.LoadAsync<T>(fileName).ContinueWith((task) =>
            {
                this.LoadContinuation(fileName, task);
                onComplete?.Invoke(state,task.Result.Item1, task.Result.Item2);
            }, completionScheduler);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            onComplete?.Invoke(state, AGLoadResult.Failure,default(T));
        }
    }

    void LoadContinuation<T>(string fileName, Task<(AGLoadResult, T)> task)
    {
        if (task.Exception != null)
        {
            NoThreadLog.Error(
                string.Format("LoadContinuation Exception! [Slot:{0}] Exception:{1}", fileName, task.Exception));
        }
        if (task.Result.Item1 == AGLoadResult.Failure)
        {
            NoThreadLog.Error(
                "LoadContinuation FAILURE! [Slot:" + fileName + "]");
        }
        else
        {
            NoThreadLog.Debug(
                "LoadContinuation SUCCESS! [Slot:" + fileName + "]");
        }
        NoThreadLog.Debug("LoadContinuation ExitReadLock! [Slot:" + fileName + "]");
        // Pairs with EnterReadLock in LoadSync or Load.
        this.ReadWriteLock.ExitReadLock();
    }

    internal Task<(AGLoadResult, T)> LoadAsync<T>(string fileName)
    {
        Log.Debug("LoadAsync call fileName:" + fileName);
        return Task.Run(async () =>
        {
            try {
                PlatformRulesCheckFileName(fileName);
                Log.Debug("LoadAsync START - call fileName:" + fileName);
                // The backend tuple is returned unchanged; only exceptions are mapped to (Failure,
                // default(T)).
                var t = await Persistency.Load<T>(fileName);
                Log.Debug(string.Format("LoadAsync END - call fileName:{0} item1:{1} item2:{2}", fileName, t.Item1, t.Item2));
                return t;
            } catch (Exception e) {
                Log.Error(string.Format("LoadAsync Exception - e:{0}", e));
                return (AGLoadResult.Failure, default(T));
            }
        });
    }

    public AGDeleteResult DeleteSync(string fileName)
    {
        NoThreadLog.Debug("DeleteSync fileName:" + fileName);
        // Write lock as for saves, released by DeleteContinuation.
        this.ReadWriteLock.EnterWriteLock();
        var t = Task.Run(async () => await DeleteAsync(fileName));
        t.Wait();

        this.DeleteContinuation(fileName, t);

        return t.Result;
    }

    public void Delete<TState>(TState state, string fileName, Action<TState, AGDeleteResult> onComplete)
    {
        try
        {
            var completionScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            NoThreadLog.Debug(
                string.Format("Delete state:{0} fileName:{1} EnterWriteLock", state, fileName));
            this.ReadWriteLock.EnterWriteLock();
            this.DeleteAsync(fileName).ContinueWith((taskResult) =>
            {
                this.DeleteContinuation(fileName, taskResult);
                onComplete?.Invoke(state, taskResult.Result);
            }, completionScheduler);
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            onComplete?.Invoke(state, AGDeleteResult.Failure);
        }
    }

    void DeleteContinuation(string fileName, Task<AGDeleteResult> task)
    {
        if (task.Exception != null)
        {
            NoThreadLog.Error(
                string.Format("DeleteContinuation Exception! [Slot:{0}] Exception:{1}", fileName, task.Exception));
        }
        if (task.Result == AGDeleteResult.Failure)
        {
            NoThreadLog.Error(
                "DeleteContinuation FAILURE! [Slot:" + fileName + "]");
        }
        else
        {
            NoThreadLog.Debug(
                "DeleteContinuation SUCCESS! [Slot:" + fileName + "]");
        }
        NoThreadLog.Debug("DeleteContinuation ExitWriteLock! [Slot:" + fileName + "]");
        this.ReadWriteLock.ExitWriteLock();
    }

    internal Task<AGDeleteResult> DeleteAsync(string fileName)
    {
        Log.Debug("DeleteAsync call fileName:" + fileName);
        return Task.Run(async () =>
        {
            try {
                PlatformRulesCheckFileName(fileName);
                Log.Debug("DeleteAsync START - call fileName:" + fileName);
                var t = await Persistency.Delete(fileName);
                Log.Debug("DeleteAsync END - call fileName:" + fileName);
                return t;
            } catch (Exception e) {
                Log.Error(string.Format("DeleteAsync Exception - e:{0}", e));
                return AGDeleteResult.Failure;
            }
        });
    }

    public AGSaveResult SaveGameSettingsSync(Dictionary<string, object> allData)
    {
        // Settings are serialized to bytes and saved under the reserved settings slot name and
        // metadata, which CheckSaveMetaData accepts for this file name only.
        return SaveSync(AGPlayerPrefs.AllGameSettingsBinarySlotName, AGPlayerPrefs.AllGameSettingsBinarySlotMetaData, AGSerializer.ToByteArray(allData));
    }

    public (AGLoadResult, Dictionary<string, object>) LoadGameSettingsSync()
    {
        var existsResult = AGPlatformManager.Instance.Persistency.ExistsSync(AGPlayerPrefs.AllGameSettingsBinarySlotName);
        // A failed exists check and a missing file both return Success with a null dictionary, so
        // callers must treat null as no saved settings rather than as an error.
        if (existsResult.Item1 != AGExistsResult.Success || !existsResult.Item2) {
            // This is a not expected situation, but we don't want to crash at the start of each game because of this.
            return (AGLoadResult.Success, null);
        }
        return LoadSync<Dictionary<string, object>>(AGPlayerPrefs.AllGameSettingsBinarySlotName);
    }


    /// <summary>
    /// Unity calls Update once per frame on an active MonoBehaviour; the null-conditional skips the
    /// backend tick until Persistency is set.
    /// </summary>
    public void Update()
    {
        Persistency?.RunUpdate();
    }

    /// <summary>
    /// Example: a 32-character name throws NotSupportedException; inside the async wrappers and
    /// ExistsFcn that exception is caught and reported as Failure.
    /// </summary>
    void PlatformRulesCheckFileName(string fileName)
    {
        // 31 works for PS4
        if (fileName.Length > 31)
        {
            throw new NotSupportedException("fileName:" + fileName +" not accepted! PS4 has 31 char limit for a DirName (we call fileName). So change this, otherwise it wouldn't work on PS4");
        }
    }
}
