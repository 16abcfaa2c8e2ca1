// Stand-in for Unity (not Unity): scenes. The host lists the scenes in build order, each built by
// a callback; loading one replaces the scene's objects and keeps those marked DontDestroyOnLoad.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        internal static readonly List<(string name, Action build)> buildScenes = new List<(string, Action)>();
        static Scene active = new Scene { name = "", buildIndex = -1 };
        static int pending = -1;

        public static Scene GetActiveScene() => active;

        public static void LoadScene(string sceneName)
        {
            int index = buildScenes.FindIndex(s => s.name == sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            LoadScene(index);
        }

        // Inside a frame the load happens at its end, as in Unity; from the host it happens at once.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= buildScenes.Count)
            {
                Debug.LogError($"Scene with build index {sceneBuildIndex} couldn't be loaded because it is not in the build settings.");
                return;
            }
            pending = sceneBuildIndex;
            if (!Engine.InFrame) LoadPending();
        }

        internal static void LoadPending()
        {
            if (pending < 0) return;
            int index = pending;
            pending = -1;
            Engine.DestroyAll(keepMarked: true);
            active = new Scene { name = buildScenes[index].name, buildIndex = index };
            Engine.Build(buildScenes[index].build);
            Engine.DestroyDue();
        }

        internal static void Reset()
        {
            buildScenes.Clear();
            active = new Scene { name = "", buildIndex = -1 };
            pending = -1;
        }
    }
}
