/*
 * Shared coroutine yield objects and blocking Addressables loaders. The yield instructions are
 * created once and reused by every caller. The loaders start Addressables operations and wait for
 * them on the calling thread. They first resolve the key to resource locations and release that
 * lookup handle before returning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

public static class AGUtils
{
    public static WaitForEndOfFrame waitEndOfFrame = new WaitForEndOfFrame();
    public static WaitForSeconds WaitForSeconds0_25f = new WaitForSeconds(0.25f);
    /// <summary>
    /// Five preset delays of 0, 0.1, 0.15, 0.2 and 0.25 seconds, which WaitForSecondsRandom0_0_25
    /// picks from.
    /// </summary>
    public static WaitForSeconds[] WaitForSeconds0_0_25f = new WaitForSeconds[] {
        new WaitForSeconds(0f), new WaitForSeconds(0.1f), new WaitForSeconds(0.15f), new WaitForSeconds(0.2f), new WaitForSeconds(0.25f)
    };

    public static WaitForSeconds WaitForSecondsRandom0_0_25()
    {
        // The integer Range excludes its upper bound, so indices 0 through 4 are equally likely,
        // each preset a fifth of the time.
        int randomIndex = UnityEngine.Random.Range(0, WaitForSeconds0_0_25f.Length);
        return WaitForSeconds0_0_25f[randomIndex];
    }

    /// <summary>
    /// Returns default when the location lookup fails or finds nothing, and throws when the first
    /// location comes from the legacy Resources provider. Otherwise it loads only from the first
    /// location found.
    /// </summary>
    public static TObject LoadAddressablesAssetSync<TObject>(string resKey)
    {
        Debug.Log($"LoadAddressablesAssetSync resKey:{resKey} START");

        AsyncOperationHandle<IList<IResourceLocation>> locationOpHandle = Addressables.LoadResourceLocationsAsync(resKey, typeof(TObject));
        locationOpHandle.WaitForCompletion();
        if (locationOpHandle.Status == AsyncOperationStatus.Succeeded)
        {
            if (locationOpHandle.Result.Count == 0)
            {
                Debug.LogError($"Addressables resource with key:{resKey} exists BUT has zero location?!! Check the key! It's case sensitive!");
                Addressables.Release(locationOpHandle);
                return default(TObject);
            }
            // This provider id marks an asset found in a Resources folder rather than in
            // Addressables. The location handle is released before throwing so the lookup is not
            // kept.
            if (locationOpHandle.Result[0].ProviderId == "UnityEngine.ResourceManagement.ResourceProviders.LegacyResourcesProvider")
            {
                Addressables.Release(locationOpHandle);
                throw new Exception($"resKey:{resKey} is on Resources instead of addressables! Move out of resources or change API to Resources.Load");
            }
            // Only the location handle is released below. Releasing the asset handle would let
            // Addressables unload the asset being returned.
            AsyncOperationHandle<TObject> assetOpHandle = Addressables.LoadAssetAsync<TObject>(locationOpHandle.Result[0]);
            assetOpHandle.WaitForCompletion();
            var result = assetOpHandle.Result;
            Addressables.Release(locationOpHandle);
            Debug.Log($"LoadAddressablesAssetSync resKey:{resKey} END");
            return result;
        }
        Addressables.Release(locationOpHandle);
        Debug.Log($"LoadAddressablesAssetSync resKey:{resKey} END");
        return default(TObject);
    }

    /// <summary>
    /// Loads every asset under the key. It returns null only when the location lookup itself fails;
    /// a successful lookup with no locations still goes on to load.
    /// </summary>
    public static IList<TObject> LoadAddressablesAssetsSync<TObject>(string resKey)
    {
        Debug.Log($"LoadAddressablesAssetsSync resKey:{resKey} START");

        AsyncOperationHandle<IList<IResourceLocation>> locationOpHandle = Addressables.LoadResourceLocationsAsync(resKey, typeof(TObject));
        locationOpHandle.WaitForCompletion();
        if (locationOpHandle.Status == AsyncOperationStatus.Succeeded)
        {
            // The null callback means nothing runs as each asset loads.
            AsyncOperationHandle<IList<TObject>> assetOpHandle = Addressables.LoadAssetsAsync<TObject>(resKey, null);
            assetOpHandle.WaitForCompletion();
            var result = assetOpHandle.Result;
            Addressables.Release(locationOpHandle);
            Debug.Log($"LoadAddressablesAssetsSync resKey:{resKey} END");
            return result;
        }
        Addressables.Release(locationOpHandle);
        Debug.Log($"LoadAddressablesAssetsSync resKey:{resKey} END");
        return null;
    }
}
