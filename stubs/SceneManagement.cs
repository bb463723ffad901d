// Stand-in for the Unity engine's scene management: not Unity, only a plain replacement that keeps
// the names of the open scenes. A play session starts with one open scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly List<Scene> Open = new List<Scene>();

        public static int sceneCount => Open.Count;

        public static Scene GetSceneAt(int index)
        {
            return Open[index];
        }

        /// <summary>
        /// Single destroys every root object not kept by DontDestroyOnLoad and leaves the new scene
        /// alone open; Additive opens one more.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in Object.FindAll<GameObject>())
                {
                    if (!go.Kept && go.transform.parent == null)
                    {
                        Object.Destroy(go);
                    }
                }
                Open.Clear();
            }
            Open.Add(new Scene { name = sceneName });
        }

        internal static void Start()
        {
            Open.Clear();
            Open.Add(new Scene { name = "Main" });
        }
    }
}
