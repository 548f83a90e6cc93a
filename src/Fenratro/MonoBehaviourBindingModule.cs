/*
 * Binds the Unity scene objects the game depends on as Ninject singletons, looking for each in the
 * loaded scene before creating it. The named main GameObject is the anchor: it is kept across
 * scene loads, UpdaterManager and the IPlatform component are added to it, and a newly
 * instantiated AudioController is parented under it. Because those factories fetch the main object
 * through the kernel, it is created on demand whichever binding is resolved first. Canvas and
 * AudioController fall back to prefabs under Resources, and both return null when neither a scene
 * object nor the prefab exists.
 */
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using System;
using UnityEngine;
using Fenratro.Audio;
using Fenratro.Utility;
using Fenratro.Platform;
using Fenratro.UI;
using Fenratro.Events;
using Fenratro.Data;
using Fenratro.Controller;
using Fenratro.Map;
using Artemis.Blackboard;

namespace Fenratro
{
    public class MonoBehaviourBindingModule : NinjectModule
    {
        public override void Load()
        {
            Bind<GameObject>().ToMethod(OnCreateMainGameObject).InSingletonScope().Named(GameConfig.MainGameObjectName);
            Bind<Canvas>().ToMethod(OnCreateCanvas).InSingletonScope();
            Bind<AudioController>().ToMethod(OnCreateAudioController).InSingletonScope();
            Bind<UpdaterManager>().ToMethod(OnCreateUpdaterManager).InSingletonScope();
            Bind<IPlatform>().ToMethod(OnCreatePlatform).InSingletonScope();
        }

        private Canvas OnCreateCanvas(IContext context)
        {
            var canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
            if (canvas == null)
            {
                var prefab = Resources.Load<GameObject>("UI/Canvas");
                if (prefab)
                {
                    canvas = prefab.GetComponent<Canvas>();
                    canvas = UnityEngine.Object.Instantiate(canvas);
                    return canvas;
                }
            }
            return canvas;
        }

        private GameObject OnCreateMainGameObject(IContext context)
        {
            // Matching by name rather than type lets a GameObject with this name that is already
            // in the scene be reused; Array.Find returns null when nothing matches.
            var mainGameObject = Array.Find(UnityEngine.Object.FindObjectsOfType<GameObject>(), (item) => item.name == GameConfig.MainGameObjectName);
            if (mainGameObject == null)
            {
                mainGameObject = new GameObject(GameConfig.MainGameObjectName);
            }

            UnityEngine.Object.DontDestroyOnLoad(mainGameObject);
            return mainGameObject;
        }
        private AudioController OnCreateAudioController(IContext context)
        {
            var found = UnityEngine.Object.FindObjectOfType<AudioController>();
            if (!found)
            {
                var prefab = Resources.Load<GameObject>("Audio/Audio");
                var main = Kernel.Get<GameObject>(GameConfig.MainGameObjectName);
                if (prefab && main)
                {
                    return UnityEngine.Object.Instantiate(prefab.GetComponent<AudioController>(), main.transform);
                }
            }
            return found;
        }
        private UpdaterManager OnCreateUpdaterManager(IContext context)
        {
            return Kernel.Get<GameObject>(GameConfig.MainGameObjectName).AddComponent<UpdaterManager>();
        }
        private IPlatform OnCreatePlatform(Ninject.Activation.IContext context)
        {
            var platform = Kernel.Get<GameObject>(GameConfig.MainGameObjectName).AddComponentIfNotExist<WeGamePlatform>();
            // The component is found or added by Unity rather than constructed by the kernel, so
            // Inject is what fills its injectable members.
            context.Kernel.Inject(platform);
            return platform;
        }
    }
}
