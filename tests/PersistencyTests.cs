/*
 * Drives the persistency service that StartLibrary sets up over the temporary save folder. It
 * checks sync and callback forms of save, load, exists, delete and file listing. Saves land as
 * "<name>.save" in SavePath. Callbacks are awaited by pumping frames and must run on the test's
 * own thread. It also checks AGPlayerPrefs in three settings. In a build, prefs persist through
 * the reserved settings save and reload in the next session. In the editor they go to Unity's
 * PlayerPrefs. A separate game settings text file lives in the data folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using UnityEngine;

public class PersistencyTests : GameTest
{
    /// <summary>
    /// One shared metadata with a title; metadata with no title makes SaveSync throw, as a test
    /// below checks.
    /// </summary>
    static readonly SaveMetaData Slot = new SaveMetaData { Title = "Slot" };

    static IAGPlatformPersistency Persistency => AGPlatformManager.Instance.Persistency;

    [SetUp]
    public void Start()
    {
        StartLibrary();
    }

    [Test]
    public void SavedFilesLoadBackAndTheCallbacksComeOnTheMainThread()
    {
        // Starting the library does not create the save folder; the first save does.
        Assert.That(Directory.Exists(SavePath), Is.False);

        Assert.That(Persistency.SaveSync("first", Slot, AGSerializer.ToByteArray("one")), Is.EqualTo(AGSaveResult.Success));
        Assert.That(Persistency.SaveSync("second", Slot, new List<int> { 2 }.ToByteArray()), Is.EqualTo(AGSaveResult.Success));

        Assert.That(File.Exists(Path.Combine(SavePath, "first.save")), Is.True);
        Assert.That(Persistency.LoadSync<string>("first"), Is.EqualTo((AGLoadResult.Success, "one")));
        Assert.That(Persistency.LoadSync<List<int>>("second").Item2, Is.EqualTo(new[] { 2 }));
        var threads = new List<int>();
        AGSaveResult? saved = null;
        // The async form returns at once; the result comes later through the callback, along with
        // the state object that was passed in.
        Persistency.Save("state", "third", Slot, "three".ToByteArray(), (state, result) =>
        {
            threads.Add(Thread.CurrentThread.ManagedThreadId);
            saved = result;
        });
        // FramesUntil polls in 0.01 s frames for up to 10 s, so the callback is only delivered
        // while frames are run.
        FramesUntil(() => saved != null);
        (AGLoadResult, string)? loaded = null;
        Persistency.Load<string, string>("state", "third", (state, result, data) =>
        {
            threads.Add(Thread.CurrentThread.ManagedThreadId);
            loaded = (result, data);
        });
        FramesUntil(() => loaded != null);
        Assert.That(saved, Is.EqualTo(AGSaveResult.Success));
        Assert.That(loaded, Is.EqualTo((AGLoadResult.Success, "three")));
        // The callbacks for save and load must both arrive on the test's thread, which is the one
        // running the frames.
        Assert.That(threads, Is.All.EqualTo(Thread.CurrentThread.ManagedThreadId));
        Assert.That(Persistency.LoadSync<string>("missing").Item1, Is.EqualTo(AGLoadResult.Failure));
        // Three arbitrary bytes are not valid serialized data, so loading them must report Failure
        // rather than throw.
        File.WriteAllBytes(Path.Combine(SavePath, "broken.save"), new byte[] { 1, 2, 3 });
        Assert.That(Persistency.LoadSync<string>("broken").Item1, Is.EqualTo(AGLoadResult.Failure));
        // Data written from a Version must also fail to load when read back as object.
        Persistency.SaveSync("other", Slot, new Version(1, 2).ToByteArray());
        Assert.That(Persistency.LoadSync<object>("other").Item1, Is.EqualTo(AGLoadResult.Failure));
    }

    [Test]
    public void ExistsAndDeleteInBothForms()
    {
        Persistency.SaveSync("a", Slot, "a".ToByteArray());
        Persistency.SaveSync("b", Slot, "b".ToByteArray());
        var exists = new List<(AGExistsResult, bool)>();
        // This check is queued before "b" is deleted, and it is expected to report true, so queued
        // results must come back in call order.
        Persistency.Exists(0, "b", (state, result, found) => exists.Add((result, found)));
        Assert.That(Persistency.ExistsSync("a"), Is.EqualTo((AGExistsResult.Success, true)));

        Assert.That(Persistency.DeleteSync("a"), Is.EqualTo(AGDeleteResult.Success));
        AGDeleteResult? deleted = null;
        Persistency.Delete(0, "b", (state, result) => deleted = result);
        FramesUntil(() => deleted != null);

        Assert.That(deleted, Is.EqualTo(AGDeleteResult.Success));
        Assert.That(Persistency.ExistsSync("a"), Is.EqualTo((AGExistsResult.Success, false)));
        Persistency.Exists(0, "b", (state, result, found) => exists.Add((result, found)));
        FramesUntil(() => exists.Count == 2);
        Assert.That(exists, Is.EqualTo(new[] { (AGExistsResult.Success, true), (AGExistsResult.Success, false) }));
    }

    [Test]
    public void GetFilesLeavesOutTheSettingsAndIgnoredFilesAndStopsAtTheBuffer()
    {
        // Writes the reserved settings save first, so the listing has that file to leave out; the
        // "agIgnore" name is left out too.
        AGPlayerPrefs.Save();
        foreach (var name in new[] { "agIgnoreTemp", "one", "two", "three" })
        {
            Persistency.SaveSync(name, Slot, name.ToByteArray());
        }
        var small = new string[2];

        // With three files to list, a buffer of two still returns Success with a count of 2; which
        // two it holds is not fixed, hence SubsetOf below.
        Assert.That(Persistency.GetFilesSync(small), Is.EqualTo((AGGetFilesResult.Success, 2)));
        var all = new string[10];
        int? found = null;
        Persistency.GetFiles(0, all, (state, result, count) => found = count);
        FramesUntil(() => found != null);

        Assert.That(small, Is.SubsetOf(new[] { "one", "two", "three" }));
        Assert.That(all.Take(found.Value), Is.EquivalentTo(new[] { "one", "two", "three" }));
    }

    [Test]
    public void LongNamesFailAndARejectedTitleLeavesPersistencyWorking()
    {
        // A 32-character name must fail in every operation.
        var name = new string('n', 32);
        Assert.That(Persistency.ExistsSync(name).Item1, Is.EqualTo(AGExistsResult.Failure));
        Assert.That(Persistency.SaveSync(name, Slot, new byte[1]), Is.EqualTo(AGSaveResult.Failure));
        Assert.That(Persistency.LoadSync<string>(name).Item1, Is.EqualTo(AGLoadResult.Failure));
        Assert.That(Persistency.DeleteSync(name), Is.EqualTo(AGDeleteResult.Failure));

        Assert.That(() => Persistency.SaveSync("slot", new SaveMetaData(), new byte[1]), Throws.Exception);
        AGSaveResult? rejected = null;
        // The reserved settings metadata is rejected, and the callback has already run when the
        // assertion below checks it, with no frames in between.
        Persistency.Save(0, "slot", AGPlayerPrefs.AllGameSettingsBinarySlotMetaData, new byte[1], (state, result) => rejected = result);

        Assert.That(rejected, Is.EqualTo(AGSaveResult.Failure));
        // After both rejections, the same name must still save and load normally.
        Assert.That(Persistency.SaveSync("slot", Slot, "kept".ToByteArray()), Is.EqualTo(AGSaveResult.Success));
        Assert.That(Persistency.LoadSync<string>("slot").Item2, Is.EqualTo("kept"));
    }

    [Test]
    public void PrefsInABuildAreSavedAndReadBackAtTheNextStart()
    {
        AGPlayerPrefs.SetInt("int", 4);
        AGPlayerPrefs.SetFloat("float", 1.5f);
        AGPlayerPrefs.SetString("string", "text");
        AGPlayerPrefs.SetInt("gone", 1);
        // A key that is set and then deleted must not be stored, so only three entries reach the
        // settings save.
        AGPlayerPrefs.DeleteKey("gone");
        AGPlayerPrefs.Save();

        Assert.That(Persistency.LoadGameSettingsSync().Item2, Has.Count.EqualTo(3));
        // Engine.Play followed by StartLibrary starts a new session that must read the saved prefs
        // back from disk.
        Engine.Play();
        StartLibrary();
        Assert.That(AGPlayerPrefs.GetInt("int"), Is.EqualTo(4));
        Assert.That(AGPlayerPrefs.GetFloat("float"), Is.EqualTo(1.5f));
        Assert.That(AGPlayerPrefs.GetString("string"), Is.EqualTo("text"));
        Assert.That(AGPlayerPrefs.HasKey("string"), Is.True);
        Assert.That(AGPlayerPrefs.HasKey("gone"), Is.False);
        // Missing keys give 0, the default that was passed, or an empty string.
        Assert.That(AGPlayerPrefs.GetInt("missing"), Is.EqualTo(0));
        Assert.That(AGPlayerPrefs.GetFloat("missing", 2f), Is.EqualTo(2f));
        Assert.That(AGPlayerPrefs.GetString("missing"), Is.EqualTo(""));
        AGPlayerPrefs.DeleteAll();
        Assert.That(AGPlayerPrefs.HasKey("int"), Is.False);
        // DeleteAll must also empty the saved settings, not just the values held in memory.
        Assert.That(Persistency.LoadGameSettingsSync().Item2, Is.Empty);
    }

    [Test]
    public void PrefsInTheEditorGoToPlayerPrefs()
    {
        // Turning the editor flag on after start-up routes AGPlayerPrefs to Unity's PlayerPrefs
        // instead of the settings save.
        Application.isEditor = true;

        AGPlayerPrefs.SetInt("editor int", 5);
        AGPlayerPrefs.SetFloat("editor float", 0.5f);
        AGPlayerPrefs.SetString("editor string", "s");

        Assert.That(PlayerPrefs.GetInt("editor int", 0), Is.EqualTo(5));
        Assert.That(AGPlayerPrefs.GetFloat("editor float"), Is.EqualTo(0.5f));
        Assert.That(AGPlayerPrefs.GetString("editor string"), Is.EqualTo("s"));
        AGPlayerPrefs.DeleteKey("editor int");
        Assert.That(PlayerPrefs.HasKey("editor int"), Is.False);
        AGPlayerPrefs.DeleteAll();
        Assert.That(AGPlayerPrefs.HasKey("editor string"), Is.False);
    }

    [Test]
    public void GameSettingsTextFileIsWrittenAndReadInTheDataPath()
    {
        Assert.That(AGPlayerPrefs.HasGameSettings(), Is.False);

        AGPlayerPrefs.SetGameSettings(new List<string> { "width=800", "height=600" });

        // The .ini file is written to Folder, the data path set by GameTest, not to SavePath, and
        // its lines read back in order.
        Assert.That(File.Exists(Path.Combine(Folder, "AGGameSettings.ini")), Is.True);
        Assert.That(AGPlayerPrefs.HasGameSettings(), Is.True);
        Assert.That(AGPlayerPrefs.GetGameSettings(), Is.EqualTo(new[] { "width=800", "height=600" }));
    }
}
