using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public struct VelteNixConfig
{
    public string CustomSaveDataPath;
    public string CustomSaveFileExtension;
    public bool GraphicsDebug;
    public long SaveDataSize;// Computational limit for save data size (in bytes)
    public Func<int> OnControllerDisconnectBeforeApplet;
    /// <summary>
    /// Must list every StatsId passed to AGPlatformStats.UpdateStats. Ids compare case-sensitively.
    /// </summary>
    public List<string> ValidStats;
}
