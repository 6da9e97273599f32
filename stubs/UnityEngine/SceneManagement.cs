// A plain stand-in for the Unity engine, written for this project: scenes are built by what the
// host registered under their names, and resources are what it registered under their paths.
using System;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        public string name;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            return Host.Resource(path) as T;
        }

        /// <summary>
        /// The host holds every asset it registered, so there is nothing to unload.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single, Additive
    }

    public struct Scene
    {
        internal readonly SceneData _data;

        internal Scene(SceneData data)
        {
            _data = data;
        }
    }

    public static class SceneManager
    {
        public static event Action<Scene> sceneUnloaded;

        /// <summary>
        /// The scene is built at the start of the next frame.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            Host.QueueSceneOp(() => Host.LoadNow(sceneName, mode));
        }

        /// <summary>
        /// The scene's objects go at the start of the next frame, and sceneUnloaded is raised then.
        /// </summary>
        public static void UnloadSceneAsync(string sceneName)
        {
            Host.QueueSceneOp(() => Host.UnloadNow(sceneName));
        }

        internal static void RaiseUnloaded(SceneData data)
        {
            if (sceneUnloaded != null) sceneUnloaded(new Scene(data));
        }

        internal static void Reset()
        {
            sceneUnloaded = null;
        }
    }
}
