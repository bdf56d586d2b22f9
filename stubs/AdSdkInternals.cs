// Stand-in for the ad SDK's internals that its scene hook (TapjoyUnityInit) calls: the Android
// binding, which is only recorded as installed, and UnityDependency, which holds the delegates it is
// given and logs each scene event with the scene's name.
using System;
using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;

namespace TapjoyUnity.Internal
{
    public static class ApiBindingAndroid
    {
        public static bool Installed;

        public static void Install()
        {
            Installed = true;
        }
    }

    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene)
        {
            Debug.Log("Ad SDK: active scene changed from '" + oldScene.name + "' to '" + newScene.name + "'");
        }

        public static void OnSceneLoaded(SceneCompat scene, int mode)
        {
            Debug.Log("Ad SDK: scene loaded '" + scene.name + "' (mode " + mode + ")");
        }

        public static void OnSceneUnloaded(SceneCompat scene)
        {
            Debug.Log("Ad SDK: scene unloaded '" + scene.name + "'");
        }
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public sealed class SceneCompat
    {
        public readonly object scene;
        public readonly bool isValid;
        public readonly int buildIndex;
        public readonly string name;
        public readonly string path;

        public SceneCompat(object scene, bool isValid, int buildIndex, string name, string path)
        {
            this.scene = scene;
            this.isValid = isValid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }
    }
}
