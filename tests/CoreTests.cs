/*
 * Checks the library's core lifecycle. A single Init builds one of each service object and becomes
 * ready only after frames, and a repeated Init is ignored. A quit, whether requested through
 * AGCore or by the host, saves the prefs and ends play. Singleton lookup finds a live component or
 * makes one. A test that calls Engine.Play and then StartLibrary again acts as a second session
 * that reads what the first one saved.
 */
using System.IO;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CoreTests : GameTest
{
    [Test]
    public void InitMakesTheServicesAndIsReadyAfterFramesAndASecondInitOnlyWarns()
    {
        // Init is called directly, not through StartLibrary, so the not-ready state can be checked
        // before any frame runs.
        AGCore.Instance.Init(new VelteNixConfig { CustomSaveDataPath = SavePath, SaveDataSize = 1 });

        Assert.That(AGPlatformManager.Instance.IsReady, Is.False);
        // A count other than one would mean a service object was created twice or never.
        Assert.That(Resources.FindObjectsOfTypeAll<AGPlatformPersistency>(), Has.Length.EqualTo(1));
        Assert.That(Resources.FindObjectsOfTypeAll<AGInputSystem>(), Has.Length.EqualTo(1));
        Assert.That(Resources.FindObjectsOfTypeAll<AGPlayerActivity>(), Has.Length.EqualTo(1));
        Assert.That(Resources.FindObjectsOfTypeAll<AGPlatformAchievements>(), Has.Length.EqualTo(1));
        Assert.That(Resources.FindObjectsOfTypeAll<AGPlatformStats>(), Has.Length.EqualTo(1));
        Assert.That(Resources.FindObjectsOfTypeAll<AGThreadLogManager>(), Has.Length.EqualTo(1));
        FramesUntil(() => AGPlatformManager.Instance.IsReady);

        // The first config, with SaveDataSize 1, stays in place, so the value 2 here must not
        // replace it.
        AGCore.Instance.Init(new VelteNixConfig { SaveDataSize = 2 });

        Assert.That(Output, Does.Contain("AGCore - [WARNING] - AGCore has already been initiated"));
        Assert.That(AGCore.Instance.VelteNixConfig.SaveDataSize, Is.EqualTo(1));
    }

    [Test]
    public void RequestQuitSavesThePrefsOnceAndTheNextSessionReadsThem()
    {
        StartLibrary();
        var core = AGCore.Instance;
        var subscriberRuns = 0;
        System.Action finish = null;
        // The subscriber stores the completion callback instead of calling it, so the quit stays
        // pending until the test invokes it.
        core.OnRequestQuit += onFinished =>
        {
            subscriberRuns++;
            finish = onFinished;
        };
        AGPlayerPrefs.SetInt("runs", 3);

        core.RequestQuit();
        // While the first request is pending, this second call must not reach the subscriber
        // again, which is why the count is 1.
        core.RequestQuit();
        Frames(2);

        Assert.That(subscriberRuns, Is.EqualTo(1));
        Assert.That(Application.isPlaying, Is.True);
        finish();
        Frames(1);
        Assert.That(Application.isPlaying, Is.False);
        Assert.That(Resources.FindObjectsOfTypeAll<AGCore>(), Is.Empty);
        // The next session reads back 3, which shows that the quit path saved the prefs before
        // play stopped.
        Engine.Play();
        StartLibrary();
        Assert.That(AGPlayerPrefs.GetInt("runs"), Is.EqualTo(3));
    }

    [Test]
    public void TheHostsQuitTakesTheSameWayOnce()
    {
        StartLibrary();
        AGPlayerPrefs.SetString("name", "host");

        // The host's quit must go through RequestQuit exactly once and write the reserved settings
        // file into the save folder.
        Application.Quit();

        Assert.That(Count("AGCore - [INFO] - RequestQuit"), Is.EqualTo(1));
        Assert.That(File.Exists(Path.Combine(SavePath, "AGReservedGameSettings.save")), Is.True);
        Engine.Play();
        StartLibrary();
        Assert.That(AGPlayerPrefs.GetString("name"), Is.EqualTo("host"));
    }

    [Test]
    public void InstanceFindsTheLiveOneMakesOneWhenNoneAndIsNullWhileTheCoreIsDestroyed()
    {
        var first = new GameObject("first").AddComponent<AGPlayerActivity>();
        var second = new GameObject("second").AddComponent<AGPlayerActivity>();
        Assert.That(AGPlayerActivity.Instance, Is.SameAs(first));
        Object.Destroy(first.gameObject);
        Assert.That(AGPlayerActivity.Instance, Is.SameAs(second));
        Object.Destroy(second.gameObject);

        var made = AGPlayerActivity.Instance;
        SceneManager.LoadScene("Next", LoadSceneMode.Single);

        Assert.That((bool)made, Is.True);
        Assert.That(made.name, Is.EqualTo("*AGPlayerActivity (Singleton)"));
        Object.Destroy(made.gameObject);
        // While AGCore is destroyed, Instance must return null rather than create a new object; a
        // fresh session restores it.
        Object.Destroy(AGCore.Instance.gameObject);
        Assert.That(AGPlayerActivity.Instance, Is.Null);
        Engine.Play();
        Assert.That(AGPlayerActivity.Instance, Is.Not.Null);
    }
}
