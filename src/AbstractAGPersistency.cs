/*
 * Defines the backend contract that AGPlatformPersistency drives: async exists, directory,
 * file-count, save, load and delete operations, plus a shared Config. GetFilePath places the file
 * name followed by Config.SaveFileExtension inside Config.DataPath using Path.Combine. PreSave,
 * PostSave and RunUpdate do nothing unless a subclass overrides them.
 */
using System;

using System.Threading.Tasks;

using UnityEngine;

internal abstract class AbstractAGPersistency
{
    public PersistencyConfig Config;

    public abstract void Init();
    public abstract void DeInit();
    public abstract Task<(AGExistsResult, bool)> ExistsAsync(string fileName);
    public abstract bool ExistsDir(string path);
    public abstract void ExistsDirAsync(string path, Action<bool> callback);

    public abstract AGCreateDirResult CreateDir(string path);
    public abstract Task<AGCreateDirResult> CreateDirTask(string path);
    public abstract Task<(AGGetFilesResult, int)> GetFilesTask(string[] files);
    public abstract Task<AGSaveResult> Save(string fileName, SaveMetaData saveMetaData, byte[] saveData);

    public abstract Task<(AGLoadResult, T)> Load<T>(string fileName);

    public abstract Task<AGDeleteResult> Delete(string fileName);

    public virtual string GetFilePath(string fileName) 
    {
        var path = System.IO.Path.Combine(Config.DataPath, fileName + Config.SaveFileExtension);
        return path;
    }

    public virtual void PreSave() { }

    public virtual void PostSave() 
        { }

    public virtual void RunUpdate() 
        { }
}
