using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using UnityEngine;

/// <summary>
/// Plays a session as a game's host does, with a temporary folder for saves and data, and keeps the
/// lines that the session prints so a test can read them.
/// </summary>
public abstract class GameTest
{
    protected string Folder;
    protected string SavePath => Path.Combine(Folder, "saves");
    TextWriter _console;
    StringWriter _output;

    [SetUp]
    public void PlaySession()
    {
        Folder = Directory.CreateTempSubdirectory("aglib-").FullName;
        Application.dataPath = Folder;
        Application.isEditor = false;
        AGCore.LogDebug = false;
        _console = Console.Out;
        _output = new StringWriter();
        Console.SetOut(_output);
        Engine.Play();
    }

    [TearDown]
    public void EndSession()
    {
        Application.Quit();
        Console.SetOut(_console);
        if (TestContext.CurrentContext.Result.Outcome.Status == TestStatus.Failed)
        {
            TestContext.Out.Write(Output);
        }
        Directory.Delete(Folder, true);
    }

    protected string Output
    {
        get
        {
            lock (Console.Out)
            {
                return _output.ToString();
            }
        }
    }

    protected int Count(string part)
    {
        return Output.Split(part).Length - 1;
    }

    /// <summary>
    /// Inits the library with the temporary save folder and runs frames until it is ready.
    /// </summary>
    protected void StartLibrary(VelteNixConfig config = default)
    {
        config.CustomSaveDataPath = SavePath;
        AGCore.Instance.Init(config);
        FramesUntil(() => AGPlatformManager.Instance.IsReady);
    }

    protected static void Frames(int count, float seconds = 0.1f)
    {
        for (var i = 0; i < count; i++)
        {
            Engine.Frame(seconds);
        }
    }

    protected static void FramesUntil(Func<bool> done)
    {
        var watch = Stopwatch.StartNew();
        while (!done() && watch.Elapsed.TotalSeconds < 10)
        {
            Engine.Frame(0.01f);
            Thread.Sleep(1);
        }
        Assert.That(done(), Is.True);
    }
}
