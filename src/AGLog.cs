/*
 * Forwards messages to the Unity console, prefixed with the name of the type argument and a level
 * tag. Debug messages print only while AGCore.LogDebug is true, and they carry a local timestamp.
 * Info, Warning and Error always print. The overloads that take a context pass that object to the
 * console.
 */
using System;
using System.Diagnostics;
using UnityEngine;

[Serializable]
public class AGLog<T> where T : class
{
    private static readonly string ClassName = typeof(T).Name;

    public void Debug(string text, UnityEngine.Object context)
    {
        if (AGCore.LogDebug)
        {
            UnityEngine.Debug.Log($"{DateTime.Now} {ClassName} - [DEBUG] - {text}", context);
        }
    }

    public void Debug(string text)
    {
        if(AGCore.LogDebug)
        {
            UnityEngine.Debug.Log($"{DateTime.Now} {ClassName} - [DEBUG] - {text}");
        }
    }

    public void Info(string text, UnityEngine.Object context)
    {
        UnityEngine.Debug.Log(ClassName + " - [INFO] - " + text, context);
    }

    public void Info(string text)
    {
        UnityEngine.Debug.Log(ClassName + " - [INFO] - " + text);
    }

    public void Warning(string text, UnityEngine.Object context)
    {
        UnityEngine.Debug.LogWarning(ClassName + " - [WARNING] - " + text, context);
    }

    public void Warning(string text)
    {
        UnityEngine.Debug.LogWarning(ClassName + " - [WARNING] - " + text);
    }

    public void Error(string text, UnityEngine.Object context)
    {
        UnityEngine.Debug.LogError(ClassName + " - [ERROR] - " + text, context);
    }

    public void Error(string text)
    {
        UnityEngine.Debug.LogError(ClassName + " - [ERROR] - " + text);
    }
}
