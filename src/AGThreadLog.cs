/*
 * Lets code on worker threads log without calling Unity's logging directly. Both AGThreadLog and
 * the manager's own methods push (text, level) pairs onto one static ConcurrentQueue. The
 * manager's Update, on the main thread, drains that queue in enqueue order and prints each message
 * through AGLog. Debug lines are filtered by AGCore.LogDebug when they are printed, not when they
 * are queued. AGThreadLog adds its type name as a prefix; the manager's own methods do not.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;

public class AGThreadLog<T> where T : class
{
    private static readonly string ClassName = typeof(T).Name;

    public void Debug(string text)
    {
        // Queued straight into the manager's static queue, without reaching for the manager from
        // this thread; the lines wait there until a manager's Update prints them.
        AGThreadLogManager.Messages.Enqueue(($"{ClassName} - " + text, AGThreadLogManager.LogLevel.DEBUG));
    }

    public void Info(string text)
    {
        AGThreadLogManager.Messages.Enqueue(($"{ClassName} - " + text, AGThreadLogManager.LogLevel.INFO));
    }

    public void Warning(string text)
    {
        AGThreadLogManager.Messages.Enqueue(($"{ClassName} - " + text, AGThreadLogManager.LogLevel.WARNING));
    }

    public void Error(string text)
    {
        AGThreadLogManager.Messages.Enqueue(($"{ClassName} - " + text, AGThreadLogManager.LogLevel.ERROR));
    }
}

[Serializable]
public class AGThreadLogManager : AGSingletonMonoBehaviour<AGThreadLogManager>
{
    internal enum LogLevel
    {
        DEBUG,
        WARNING,
        ERROR,
        INFO,
    }
    
    [SerializeField] 
    private AGLog<AGThreadLogManager> Log = new AGLog<AGThreadLogManager>();
    
    [SerializeField] 
    internal static ConcurrentQueue<(string, LogLevel)> Messages = new ConcurrentQueue<(string, LogLevel)>();

    public void Init()
    {
        Log.Debug("################################## AGThreadLogManager");
    }
    
    public void Debug(string text)
    {
        Messages.Enqueue((text, LogLevel.DEBUG));
    }

    public void Info(string text)
    {
        Messages.Enqueue((text, LogLevel.INFO));
    }

    public void Warning(string text)
    {
        Messages.Enqueue((text, LogLevel.WARNING));
    }

    public void Error(string text)
    {
        Messages.Enqueue((text, LogLevel.ERROR));
    }

    /// <summary>
    /// Method called in the Main thread!
    /// </summary>
    public void Update()
    {
        // Keeps draining until the queue is empty, which includes messages other threads add while
        // the loop runs.
        while (!Messages.IsEmpty)
        {
            if (Messages.TryDequeue(out var log))
            {
                switch (log.Item2)
                {
                    case LogLevel.DEBUG:
                        // The line is printed under the AGThreadLogManager prefix, after any class
                        // prefix added when it was queued. A debug timestamp reflects print time,
                        // not the time it was queued.
                        Log.Debug(log.Item1);
                        break;
                    case LogLevel.WARNING:
                        Log.Warning(log.Item1);
                        break;
                    case LogLevel.ERROR:
                        Log.Error(log.Item1);
                        break;
                    case LogLevel.INFO:
                        Log.Info(log.Item1);
                        break;
                }
            }
        }
    }
}
