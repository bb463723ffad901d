/*
 * Logs a warning with the path, then creates the directory and any missing parent folders.
 */
using System.IO;
using UnityEngine;

public class DirectoryHack
{
    public static void CreateDirectory(string path)
    {
        Debug.LogWarning("ZZZ Creating dir! Path:" + path);
        Directory.CreateDirectory(path);
    }
}
