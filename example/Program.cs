// The start: does the host's part for the library. It plays a session, starts AG Lib with the save
// folder given as the first argument, runs frames until the platform is ready, counts this run in
// the player prefs and quits, which saves them.
using UnityEngine;

Engine.Play();
AGCore.LogDebug = true;
AGCore.Instance.Init(new VelteNixConfig { CustomSaveDataPath = args.Length > 0 ? args[0] : null });
while (!AGPlatformManager.Instance.IsReady)
{
    Engine.Frame(1f / 60);
}
var runs = AGPlayerPrefs.GetInt("runs") + 1;
AGPlayerPrefs.SetInt("runs", runs);
Debug.Log($"run {runs}");
AGCore.Instance.RequestQuit();
