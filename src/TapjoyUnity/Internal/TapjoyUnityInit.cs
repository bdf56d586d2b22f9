/*
 * Connects Unity's SceneManager to UnityDependency. The first Awake of any instance installs the
 * Android binding and forwards scene change, load and unload events. It also supplies delegates
 * for scene count, the active scene, the scene at an index, and JSON serialization, with each
 * scene passed as a SceneCompat built by Wrap.
 */
using System;
using TapjoyUnity.Internal.UnityCompat;
using UnityEngine;
using UnityEngine.SceneManagement;
using Env = System.Environment;
using Object = UnityEngine.Object;

namespace TapjoyUnity.Internal
{
    public sealed class TapjoyUnityInit : MonoBehaviour
    {
        /// <summary>
        /// The flag is static, so later instances skip setup and events are not forwarded twice.
        /// </summary>
        private static bool initialized = false;

        private void Awake()
        {
            if (!initialized)
            {
                initialized = true;

                ApiBindingAndroid.Install();

                SceneManager.activeSceneChanged += (oldScene, newScene) =>
                    UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));

                SceneManager.sceneLoaded += (scene, mode) =>
                    UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);

                SceneManager.sceneUnloaded += scene =>
                    UnityDependency.OnSceneUnloaded(Wrap(scene));

                UnityDependency.sceneCount = () => SceneManager.sceneCount;

                UnityDependency.GetActiveScene = () => Wrap(SceneManager.GetActiveScene());

                UnityDependency.GetSceneAt = index => Wrap(SceneManager.GetSceneAt(index));

                UnityDependency.ToJson = JsonUtility.ToJson;
            }
        }

        /// <summary>
        /// Copies the scene's validity, build index, name and path into a SceneCompat.
        /// </summary>
        private static SceneCompat Wrap(Scene scene)
        {
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
