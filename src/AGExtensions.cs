/*
 * Extension helpers that turn byte counts into size text, find objects and open scenes, build
 * hierarchy paths, convert UTF-8 text to and from Base64, and cut off file extensions. The three
 * ToHumanReadable overloads widen their integer to double and share one formatter. The other
 * helpers stand alone, and the unit table is the only shared state.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class AGExtensions
{
    /// <summary>
    /// Units are indexed by how many times the value was divided by 1024, and the last entry caps
    /// the scale.
    /// </summary>
    static string[] sizes = { "B", "KB", "MB", "GB", "TB" };

    public static string ToHumanReadable(this uint totalBytes)
    {
        return ToHumanReadableInternal(totalBytes);
    }

    public static string ToHumanReadable(this int totalBytes)
    {
        return ToHumanReadableInternal(totalBytes);
    }

    public static string ToHumanReadable(this long totalBytes)
    {
        return ToHumanReadableInternal(totalBytes);
    }

    /// <summary>
    /// Divides by 1024 until the value is below 1024 or the unit reaches TB, then prints at most
    /// two decimals. For 1536 one division gives 1.5, so the result is "1.5 KB". 1023 stays "1023
    /// B". A negative count never enters the loop and keeps "B".
    /// </summary>
    private static string ToHumanReadableInternal(double totalBytes)
    {
        int order = 0;
        while (totalBytes >= 1024 && order < sizes.Length - 1)
        {
            order++;
            totalBytes = totalBytes / 1024;
        }

        return String.Format("{0:0.##} {1}", totalBytes, sizes[order]);
    }

    public static T[] FindAllObjectsLikeRuntime<T>(this MonoBehaviour obj) where T : Component
    {
        return FindAllObjectsLikeRuntimeR<T>();
    }

    public static T[] FindAllObjectsLikeRuntimeR<T>() where T : Component
    {
        // FindObjectsOfTypeAll also returns inactive objects and loaded assets, not only active
        // scene objects.
        return Resources.FindObjectsOfTypeAll<T>();
    }

    public static bool Contains<T>(this T[] originalArray, T obj, int indexLimit) where T : UnityEngine.Object
    {
        // Stops at whichever comes first, the array end or indexLimit, so a limit past the length
        // does no harm and a limit of zero or less returns false.
        for (int i = 0; i < originalArray.Length && i < indexLimit; i++)
        {
            if (originalArray[i] == obj)
                return true;
        }
        return false;
    }

    public static string Base64Encode(this string plainText)
    {
        var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
        return System.Convert.ToBase64String(plainTextBytes);
    }
    public static string Base64Decode(this string base64EncodedData)
    {
        var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
        return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
    }

    public static Scene[] GetAllOpenScenes()
    {
        int countLoaded = SceneManager.sceneCount;

        Scene[] loadedScenes = new Scene[countLoaded];

        for (int i = 0; i < countLoaded; i++)
        {
            loadedScenes[i] = SceneManager.GetSceneAt(i);
        }

        return loadedScenes;
    }

    public static string GetFullHierarchyName(this GameObject go)
    {
        return GetFullHierarchyName(go.transform);
    }
    public static string GetFullHierarchyName(this Transform t)
    {
        // Each parent's name is put in front, so Leaf under Child under Root gives
        // "Root/Child/Leaf".
        string path = t.name;
        while (t.parent != null)
        {
            t = t.parent;
            path = t.name + "/" + path;
        }
        return path;
    }

    public static string GetFullPathWithoutExtension(this string path)
    {
        int lastPeriod;
        // Everything from the last period onward is dropped, and a path with no period comes back
        // unchanged.
        if ((lastPeriod = path.LastIndexOf('.')) != -1)
        {
            return path.Substring(0, lastPeriod);
        }
        return path;
    }
}
