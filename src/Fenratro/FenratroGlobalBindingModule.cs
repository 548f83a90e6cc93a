/*
 * Wires the game's shared services into the Ninject kernel, nearly all in singleton scope, so the
 * first resolve builds the one instance that every later request receives. Interface and
 * concrete-class keys are joined by resolving one through the other: IEventRouter goes through
 * EventRouter, while ResourceManager, TimeSystem and WorldPreLoader go through their interfaces,
 * so both keys hand out the same object. SystemSetting is loaded from its JSON file when it exists
 * and created otherwise. ICoroutineRunner comes from the UpdaterManager bound in
 * MonoBehaviourBindingModule, so both modules must be loaded into the same kernel.
 */
using Fenratro;
using System.IO;
using Newtonsoft.Json;
using Ninject;
using Ninject.Activation;
using Ninject.Modules;
using UnityEngine;
using Artemis;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Mod;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.Map;
using Fenratro.Utility;

using Artemis.Blackboard;
using Fenratro.Controller;

namespace Fenratro
{
    public class FenratroGlobalBindingModule : NinjectModule
    {
        public override void Load()
        {
            Bind<SystemSetting>().ToMethod(OnCreateSystemSetting).InSingletonScope();
            Bind<IModManager>().To<ModManager>().InSingletonScope();

            Bind<IResourceProvider>().To<ResourceManager>().InSingletonScope();
            Bind<IDataProvider>().To<AsyncDataManager>().InSingletonScope();
            Bind<ICullingManager>().To<CullingManager>().InSingletonScope();
            Bind<IEntityManager>().To<EntityManager>().InSingletonScope();
            Bind<ITeammate>().To<Teammate>().InSingletonScope();
            Bind<ITimeSystem>().To<TimeSystem>().InSingletonScope();
            Bind<IAudioManager>().To<AudioManager>().InSingletonScope();
            // Resolving through the singleton EventRouter binding below makes IEventRouter and
            // EventRouter return the same instance.
            Bind<IEventRouter>().ToMethod(context => context.Kernel.Get<EventRouter>()).InSingletonScope();
            Bind<IWorldPreLoader>().To<WorldPreLoader>().InSingletonScope();
            
            Bind<EventRouter>().ToSelf().InSingletonScope();
            Bind<UIManager>().ToSelf().InSingletonScope();
            Bind<InputManager>().ToSelf().InSingletonScope();
            Bind<EntityWorld>().ToSelf().InSingletonScope();
            // The single GameData instance is built with true for its constructor parameter named
            // withEvent.
            Bind<GameData>().ToSelf().InSingletonScope().WithConstructorArgument("withEvent", true);
            Bind<BlackBoard>().ToSelf().InSingletonScope();
            Bind<FenratroSceneManager>().ToSelf().InSingletonScope();
            Bind<AchievementManager>().ToSelf().InSingletonScope();
            Bind<CharacterManager>().ToSelf().InSingletonScope();
            Bind<ICoroutineRunner>().ToMethod(context => context.Kernel.Get<UpdaterManager>()).InSingletonScope();
            // No scope is set here, yet every resolve returns the IResourceProvider singleton cast
            // back to its class; the cast throws if that interface is ever rebound to another
            // type.
            Bind<ResourceManager>().ToMethod(context => (ResourceManager)context.Kernel.Get<IResourceProvider>());
            Bind<TimeSystem>().ToMethod(context => (TimeSystem)context.Kernel.Get<ITimeSystem>());
            Bind<WorldPreLoader>().ToMethod(context => (WorldPreLoader)context.Kernel.Get<IWorldPreLoader>());
            Bind<NormalEventController>().ToSelf().InSingletonScope();
        }

        private SystemSetting OnCreateSystemSetting(IContext context) =>
            File.Exists(SystemSetting.FileName) ?
            JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName)) :
            SystemSetting.CreateFile();

        private IDataProvider OnCreateEditorDataProvider(IContext context)=>
            new AsyncDataManager(new EditorResourceProvider(Kernel.Get<UpdaterManager>()), "Config/TextFiles/");

        private void OnActivation<T>(IContext context, NinjectProxy<T> proxy)=>
            proxy.Value = context.Kernel.Get<T>();
    }
}
