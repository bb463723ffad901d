/*
 * Stores each save as one file on local disk. Init fills Config with the save folder and
 * extension, taking them from the core config when set, else from Unity's persistent data path and
 * ".save". The file operations read Config, so Init must run first. Each operation runs on the
 * thread pool, resolves its path through GetFilePath and turns any exception into a Failure result
 * instead of a faulted task. Loads deserialize with BinaryFormatter, with SaveFileBinder limiting
 * the types to those allowed for the requested type.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

internal class GenericPersistency : AbstractAGPersistency
{
	/// <summary>
	/// NoThreadLog serves Init and DeInit. Log is used by the file operations, including code run
	/// inside Task.Run.
	/// </summary>
	private AGLog<GenericPersistency> NoThreadLog = new AGLog<GenericPersistency>();
	private AGThreadLog<GenericPersistency> Log = new AGThreadLog<GenericPersistency>();

	public override void Init()
	{
		NoThreadLog.Debug("################################## GenericPersistency:");
		// Each override is used only when it is not null.
		Config = new PersistencyConfig
		{
			DataPath = AGCore.Instance.VelteNixConfig.CustomSaveDataPath ?? UnityEngine.Application.persistentDataPath,
			SaveFileExtension = AGCore.Instance.VelteNixConfig.CustomSaveFileExtension ?? ".save"
		};
	}

	public override void DeInit()
	{
		NoThreadLog.Debug("DeInit");
	}

	public override Task<(AGExistsResult, bool)> ExistsAsync(string fileName)
	{
		return Task.Run(() =>
		{
			try
			{
				string filePath = GetFilePath(fileName);
				Log.Debug("GenericPersistency Exists START - call fileName:" + fileName + " filePath:" + filePath);
				// File.Exists returns false instead of throwing for a file that is missing or
				// cannot be reached, so Failure mostly comes from resolving the path.
				bool fileExists = File.Exists(filePath);
				Log.Debug("GenericPersistency Exists END - call fileName:" + fileName);
				return (AGExistsResult.Success, fileExists);
			}
			catch (Exception e)
			{
				Log.Error($"GenericPersistency Exists Exception - e:{e}");
				return (AGExistsResult.Failure, false);
			}
		});
	}
	public override bool ExistsDir(string path)
	{
		return Directory.Exists(path);
	}

	/// <summary>
	/// Runs synchronously: the callback fires on the calling thread before this method returns.
	/// </summary>
	public override void ExistsDirAsync(string path, Action<bool> callback)
	{
		bool result = ExistsDir(path);
		callback?.Invoke(result);
	}

	public override AGCreateDirResult CreateDir(string path)
	{
		try
		{
			// Also succeeds when the directory already exists, and creates missing parent folders.
			Directory.CreateDirectory(path);
			return AGCreateDirResult.Success;
		}
		catch (Exception e)
		{
			Log.Error($"CreateDir Exception:{e}");
			return AGCreateDirResult.Failure;
		}
	}

	public override Task<AGCreateDirResult> CreateDirTask(string path)
	{
		return Task.Run(() =>
		{
			return CreateDir(path);
		});
	}
	/// <summary>
	/// files is a buffer owned by the caller and filled from index 0. The count says how many
	/// entries are valid, and slots past it keep their old contents. For example, a two-slot buffer
	/// and a folder holding the settings file plus slot1, slot2 and slot3 saves gets two slot
	/// names, in the order GetFiles lists them, and a count of 2.
	/// </summary>
	public override Task<(AGGetFilesResult, int)> GetFilesTask(string[] files)
	{
		return Task.Run(() =>
		{
			try
			{
				DirectoryInfo info = new DirectoryInfo(Config.DataPath);
				if (!info.Exists)
				{
					Log.Warning($"GetFiles called but directory doesn't exists. Returning empty. Path:{Config.DataPath}");
					// A missing folder is reported as Success with zero names.
					return (AGGetFilesResult.Success, 0);
				}
				FileInfo[] fileInfo = info.GetFiles("*" + Config.SaveFileExtension);
				if (fileInfo.Length > files.Length)
				{
					Log.Warning($"There are more files in the folder. Found:{fileInfo.Length} but will only return the limit that the buffer accepts:{files.Length}. Path:{Config.DataPath}");
				}
				int fileCounter = 0;
				for (int i = 0; i < fileInfo.Length && fileCounter < files.Length; i++)
				{
					string file = Path.GetFileNameWithoutExtension(fileInfo[i].Name);
					// Names are compared without their extension, so the settings file and any
					// name with the ignore prefix are never reported as saves.
					if (!file.StartsWith(AGPlayerPrefs.AllGameSettingsBinarySlotName) && !file.StartsWith(AGPlatformManager.IgnoreFileNamePrefix))
					{
						files[fileCounter] = file;
						fileCounter++;
					}
				}
				return (AGGetFilesResult.Success, fileCounter);
			}
			catch (Exception e)
			{
				Log.Error($"GenericPersistency GetFilesTask Exception - e:{e}");
				return (AGGetFilesResult.Failure, 0);
			}
		});
	}
	public override Task<AGSaveResult> Save(string fileName, SaveMetaData saveMetaData, byte[] saveData)
	{
		return Task.Run(() =>
		{
			try
			{
				string filePath = GetFilePath(fileName);
				Log.Debug("GenericPersistency Save START - call fileName:" + fileName + " filePath:" + filePath);
				// WriteAllBytes creates or overwrites the file but not its folder, so a missing
				// folder ends in Failure.
				File.WriteAllBytes(filePath, saveData);
				Log.Debug("GenericPersistency Save END - call fileName:" + fileName);
				return AGSaveResult.Success;
			}
			catch (Exception e)
			{
				Log.Error($"GenericPersistency Save Exception - e:{e}");
				return AGSaveResult.Failure;
			}
		});
	}

	public override Task<(AGLoadResult, T)> Load<T>(string fileName)
	{
		return Task.Run(() =>
		{
			try
			{
				string filePath = GetFilePath(fileName);
				Log.Debug("GenericPersistency Load START - call fileName:" + fileName + " filePath:" + filePath);
				// FileShare.Read lets other readers open the file at the same time but keeps
				// writers out until the stream closes.
				using (FileStream file = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					// The binder rejects any type in the stream outside the allowed set. That
					// makes Deserialize throw, and the load returns Failure.
					BinaryFormatter bf = new BinaryFormatter { Binder = new SaveFileBinder(typeof(T)) };
					Log.Debug("GenericPersistency Load OpenFile - call fileName:" + fileName);
					T data = (T)bf.Deserialize(file);
					Log.Debug("GenericPersistency Load END - call fileName:" + fileName);
					return (AGLoadResult.Success, data);
				}
			}
			catch (Exception e)
			{
				// A missing file, a rejected type and a cast mismatch all end here. This class
				// returns only Success or Failure, never CorruptedFileDeleted.
				Log.Error($"GenericPersistency Load Exception. T:{typeof(T)} FileName:{fileName} Exception:{e}");
				return (AGLoadResult.Failure, default(T));
			}
		});
	}
	public override Task<AGDeleteResult> Delete(string fileName)
	{
		return Task.Run(() =>
		{
			try
			{
				string filePath = GetFilePath(fileName);
				Log.Debug("GenericPersistency Delete START - call fileName:" + fileName + " filePath:" + filePath);
				// File.Delete does not throw when the file is absent, so deleting a missing save
				// still returns Success.
				File.Delete(filePath);
				Log.Debug("GenericPersistency Delete END - call fileName:" + fileName);
				return AGDeleteResult.Success;
			}
			catch (Exception e)
			{
				Log.Error($"GenericPersistency Delete Exception - e:{e}");
				return AGDeleteResult.Failure;
			}
		});
	}

}

/// <summary>
/// Lets a save file make only the type that the load asks for, the types of its own assemblies and
/// those of its type arguments, and the plain system types (values, strings, objects and generic
/// collections) that they are built of. Any other type in the file fails the load instead of being
/// made.
/// </summary>
internal class SaveFileBinder : SerializationBinder
{
	/// <summary>
	/// The type the load asked for. It decides which assemblies outside the core library may supply
	/// types.
	/// </summary>
	private readonly Type Expected;

	public SaveFileBinder(Type expected)
	{
		Expected = expected;
	}

	public override Type BindToType(string assemblyName, string typeName)
	{
		// Resolves the full assembly-qualified name. A name that cannot be resolved gives null and
		// is rejected the same way as a disallowed type.
		Type type = Type.GetType(typeName + ", " + assemblyName);
		if (type == null || !IsAllowed(type))
		{
			throw new SerializationException($"Type not allowed in a save file of {Expected}. Type:{typeName}, {assemblyName}");
		}
		return type;
	}

	private bool IsAllowed(Type type)
	{
		// Arrays, pointers and by-ref types are judged by their element type, so int[] passes as
		// an array of a value type.
		if (type.HasElementType)
		{
			return IsAllowed(type.GetElementType());
		}
		// Every generic argument must pass as well: List<int> passes, but a List of a type from an
		// unrelated assembly fails.
		if (type.IsGenericType && !type.GetGenericArguments().All(IsAllowed))
		{
			return false;
		}
		// A core-library type passes only if it is the expected type, a value type, string,
		// object, or in System.Collections.Generic. System.IO.FileInfo, for example, is refused.
		if (type.Assembly == typeof(object).Assembly)
		{
			return type == Expected || type.IsValueType || type == typeof(string) || type == typeof(object) || type.Namespace == "System.Collections.Generic";
		}
		// A type from any other assembly passes only if that assembly defines the expected type or
		// one of its type arguments.
		return IsNamedBy(Expected, type.Assembly);
	}

	private static bool IsNamedBy(Type named, Assembly assembly)
	{
		if (named.HasElementType)
		{
			return IsNamedBy(named.GetElementType(), assembly);
		}
		// A non-generic type has no arguments, so Any is false and only the direct assembly match
		// counts. For Dictionary<string, MySave>, the assembly of MySave matches through the
		// arguments.
		return named.Assembly == assembly || named.GetGenericArguments().Any(argument => IsNamedBy(argument, assembly));
	}
}
