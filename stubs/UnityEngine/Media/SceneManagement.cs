// Stand-in for UnityEngine.SceneManagement (the Unity engine is not available here). Scene files
// are not written: the host registers a builder for each scene by name (its build index is the
// order of registration), and loading a scene unloads the current one's objects (keeping
// DontDestroyOnLoad ones) and runs that builder inside Host.BuildScene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }

        public string name { get; }
        public int buildIndex { get; }
    }

    public static class SceneManager
    {
        private const int LoadFrames = 3; // frames an asynchronous load takes to reach 0.9

        private static readonly List<(string name, Action build)> s_Scenes = new List<(string, Action)>();
        private static Scene s_Active;

        static SceneManager()
        {
            Host.HostReset += () => s_Active = default;
        }

        /// <summary>Host API: what building the scene of that name does (registering a name again replaces it).</summary>
        public static void HostRegisterScene(string name, Action build)
        {
            int i = s_Scenes.FindIndex(s => s.name == name);
            if (i >= 0) s_Scenes[i] = (name, build);
            else s_Scenes.Add((name, build));
        }

        /// <summary>Loads at once (the host starts its first scene this way).</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = IndexOf(sceneName);
            if (index >= 0) Activate(index, mode);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (Check(sceneBuildIndex)) Activate(sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = IndexOf(sceneName);
            return index >= 0 ? LoadAsync(index, mode) : null;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            return Check(sceneBuildIndex) ? LoadAsync(sceneBuildIndex, mode) : null;
        }

        /// <summary>
        /// Progress goes up to 0.9 over a few frames; then, once allowSceneActivation is true, the
        /// scene is switched at the end of a frame and the operation completes.
        /// </summary>
        private static AsyncOperation LoadAsync(int index, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            int frames = 0;
            Action step = null;
            step = () =>
            {
                if (frames < LoadFrames) { frames++; op.progress = frames == LoadFrames ? 0.9f : frames * 0.9f / LoadFrames; return; }
                if (!op.allowSceneActivation) return;
                Engine.EndOfFrame -= step;
                Activate(index, mode);
                op.Complete();
            };
            Engine.EndOfFrame += step;
            return op;
        }

        private static void Activate(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                Engine.UnloadScene();
                s_Active = new Scene(s_Scenes[index].name, index);
            }
            Engine.SceneIndex = index;
            try { Host.BuildScene(s_Scenes[index].build); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static int IndexOf(string name)
        {
            int i = s_Scenes.FindIndex(s => s.name == name);
            if (i < 0) Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return i;
        }

        private static bool Check(int index)
        {
            if (index >= 0 && index < s_Scenes.Count) return true;
            Debug.LogError("Cannot load scene: Invalid scene build index " + index);
            return false;
        }
    }
}
