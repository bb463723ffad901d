/*
 * Checks the utility helpers without starting the library, except for one scene-load test. The
 * helpers covered are the byte serializer, directory creation, size and Base64 extensions,
 * hierarchy and path helpers, runtime object and scene lookup, random waits and synchronous
 * Addressables loading. It also checks that AGDontDestroyOnLoad objects and the library survive a
 * single-mode scene load, and that lifecycle callbacks are logged in order.
 */
using System.IO;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

public class UtilityTests : GameTest
{
    [Test]
    public void SerializerRoundTripsAndRejectsBadBytes()
    {
        var bytes = new[] { 1, 2 }.ToByteArray();

        Assert.That(bytes.FromByteArray<int[]>(), Is.EqualTo(new[] { 1, 2 }));
        // A null byte array gives null, while unreadable bytes throw an exception whose message
        // starts with "Failed deserialization".
        Assert.That(((byte[])null).FromByteArray<string>(), Is.Null);
        Assert.That(() => new byte[] { 9, 9 }.FromByteArray<string>(), Throws.Exception.With.Message.StartsWith("Failed deserialization"));
    }

    [Test]
    public void DirectoryHackMakesTheFolderAndWarns()
    {
        var path = Path.Combine(Folder, "made", "here");

        DirectoryHack.CreateDirectory(path);

        Assert.That(Directory.Exists(path), Is.True);
        // A nested path is created in one call and logged with its full path.
        Assert.That(Output, Does.Contain("ZZZ Creating dir! Path:" + path));
    }

    [Test]
    public void ExtensionsGiveSizesBase64NamesPathsObjectsAndScenes()
    {
        var root = new GameObject("root");
        var child = new GameObject("child");
        var leaf = new GameObject("leaf");
        child.transform.parent = root.transform;
        leaf.transform.parent = child.transform;
        root.AddComponent<Camera>();
        leaf.AddComponent<Camera>();
        var behaviour = child.AddComponent<AGDontDestroyOnLoad>();
        SceneManager.LoadScene("Extra", LoadSceneMode.Additive);

        Assert.That(512.ToHumanReadable(), Is.EqualTo("512 B"));
        Assert.That(2048u.ToHumanReadable(), Is.EqualTo("2 KB"));
        // The same helper covers int, uint and long: 3 << 30 is 3,221,225,472 bytes, shown as "3
        // GB".
        Assert.That((3L << 30).ToHumanReadable(), Is.EqualTo("3 GB"));
        Assert.That("hi".Base64Encode(), Is.EqualTo("aGk="));
        // The round trip must keep a non-ASCII character intact.
        Assert.That("héllo".Base64Encode().Base64Decode(), Is.EqualTo("héllo"));
        Assert.That(new[] { root, child, leaf }.Contains(leaf, 3), Is.True);
        // The count limits the search to the first elements, so leaf at index 2 is found with 3
        // but not with 2.
        Assert.That(new[] { root, child, leaf }.Contains(leaf, 2), Is.False);
        Assert.That(leaf.GetFullHierarchyName(), Is.EqualTo("root/child/leaf"));
        // Only the last segment's extension is removed, so the dot in the folder name "dir.v2"
        // stays, and a path with no extension is returned unchanged.
        Assert.That("dir.v2/file.txt".GetFullPathWithoutExtension(), Is.EqualTo("dir.v2/file"));
        Assert.That("dir/file".GetFullPathWithoutExtension(), Is.EqualTo("dir/file"));
        // Both cameras are found, on the root object and on the nested leaf.
        Assert.That(behaviour.FindAllObjectsLikeRuntime<Camera>(), Has.Length.EqualTo(2));
        Assert.That(AGExtensions.GetAllOpenScenes().Select(scene => scene.name), Is.EqualTo(new[] { "Main", "Extra" }));
    }

    [Test]
    public void UtilsGiveARandomWaitAndAddressablesAssetsByKey()
    {
        const string bundled = "UnityEngine.ResourceManagement.ResourceProviders.BundledAssetProvider";
        Addressables.Put("hero", "hero text", bundled);
        Addressables.Put("enemies", "orc", bundled);
        Addressables.Put("enemies", "troll", bundled);
        Addressables.Put("legacy", "old", "UnityEngine.ResourceManagement.ResourceProviders.LegacyResourcesProvider");

        // In 200 draws, every value in the table must appear and no value outside it.
        var waits = Enumerable.Range(0, 200).Select(_ => AGUtils.WaitForSecondsRandom0_0_25()).Distinct();

        Assert.That(waits, Is.EquivalentTo(AGUtils.WaitForSeconds0_0_25f));
        Assert.That(AGUtils.LoadAddressablesAssetSync<string>("hero"), Is.EqualTo("hero text"));
        Assert.That(AGUtils.LoadAddressablesAssetSync<string>("unknown"), Is.Null);
        // A key served by the legacy Resources provider throws instead of loading; an unknown key
        // returns null.
        Assert.That(() => AGUtils.LoadAddressablesAssetSync<string>("legacy"), Throws.Exception.With.Message.Contains("is on Resources"));
        // Several assets stored under one key come back in the order they were added.
        Assert.That(AGUtils.LoadAddressablesAssetsSync<string>("enemies"), Is.EqualTo(new[] { "orc", "troll" }));
    }

    [Test]
    public void KeptObjectsAndTheLibrarySurviveASingleSceneLoad()
    {
        StartLibrary();
        var kept = new GameObject("kept");
        kept.AddComponent<AGDontDestroyOnLoad>();
        var plain = new GameObject("plain");

        SceneManager.LoadScene("Next", LoadSceneMode.Single);

        Assert.That((bool)kept, Is.True);
        // A single-mode load destroys the plain object, while the kept object, one ready platform
        // manager and only the "Next" scene remain.
        Assert.That((bool)plain, Is.False);
        Assert.That(Resources.FindObjectsOfTypeAll<AGPlatformManager>().Single().IsReady, Is.True);
        Assert.That(AGExtensions.GetAllOpenScenes().Select(scene => scene.name), Is.EqualTo(new[] { "Next" }));
    }

    [Test]
    public void LifecycleEventsAreLogged()
    {
        var go = new GameObject("events");
        go.AddComponent<AGTestMonoBehaviourEvents>();

        // The destroy callbacks are already logged when the output is read, with no frames run
        // after Destroy.
        Object.Destroy(go);

        var lines = Output.Split('\n').Where(line => line.StartsWith("AGTestMonoBehaviourEvents - [INFO] - "));
        Assert.That(lines.Select(line => line.Trim().Split(' ').Last()), Is.EqualTo(new[] { "Awake", "OnEnable", "OnDisable", "OnDestroy" }));
    }
}
