// Stand-in for Unity's Addressables package, which can't be had here: a small working replacement
// that keeps assets under keys in memory. Put stands for the content build that places an asset
// under a key with the provider that loads it. Handles complete at once.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.ResourceManagement.ResourceLocations
{
    public interface IResourceLocation
    {
        string ProviderId { get; }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus
    {
        None,
        Succeeded,
        Failed
    }

    public struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }

        public TObject WaitForCompletion()
        {
            return Result;
        }
    }
}

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        sealed class Location : IResourceLocation
        {
            internal string Key;
            internal object Asset;
            public string ProviderId { get; internal set; }
        }

        static readonly List<Location> Locations = new List<Location>();

        public static void Put(string key, object asset, string providerId)
        {
            lock (Locations)
            {
                Locations.Add(new Location { Key = key, Asset = asset, ProviderId = providerId });
            }
        }

        static Location[] Find(object key, Type type)
        {
            lock (Locations)
            {
                return Locations.Where(l => Equals(l.Key, key) && type.IsInstanceOfType(l.Asset)).ToArray();
            }
        }

        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type)
        {
            return new AsyncOperationHandle<IList<IResourceLocation>>(Find(key, type));
        }

        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(IResourceLocation location)
        {
            return new AsyncOperationHandle<TObject>((TObject)((Location)location).Asset);
        }

        public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
        {
            var assets = Find(key, typeof(TObject)).Select(l => (TObject)l.Asset).ToList();
            assets.ForEach(asset => callback?.Invoke(asset));
            return new AsyncOperationHandle<IList<TObject>>(assets);
        }

        /// <summary>
        /// Assets stay in memory, so nothing needs unloading when a handle is taken back.
        /// </summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
        }
    }
}
