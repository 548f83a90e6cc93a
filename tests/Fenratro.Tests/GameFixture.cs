using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Artemis;
using Fenratro;
using Fenratro.Animation;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.FSM.Main;
using Fenratro.Features;
using Fenratro.Map;
using Fenratro.Mod;
using Fenratro.Resource;
using Fenratro.UI;
using Ninject;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenratro.Tests
{
	// Begins behind the licence check: the kernel of Game.OnBeforeSceneLoad and Game's services set in its order after the check.
	public abstract class GameTest : IDisposable
	{
		protected static readonly string DataFolder = FindData();

		readonly string setting;
		readonly List<string> made = new List<string>();

		protected GameTest()
		{
			Environment.CurrentDirectory = DataFolder;
			setting = File.Exists(SystemSetting.FileName) ? File.ReadAllText(SystemSetting.FileName) : null;
			PlayerLoop.Reset();
			Set("FSM", null);
			Set("CameraController", null);
			Game.PlayerFSM = null;
			var kernel = new StandardKernel(new MonoBehaviourBindingModule(), new FenratroGlobalBindingModule(), new BattleBindingModule());
			Set("MainObject", kernel.Get<GameObject>(GameConfig.MainGameObjectName));
			Set("Setting", kernel.Get<SystemSetting>());
			Set("Platform", kernel.Get<Fenratro.Platform.IPlatform>());
			// the check stays in force and is not called here
			Set("Mod", kernel.Get<IModManager>());
			Set("Updater", kernel.Get<UpdaterManager>());
			Set("Resource", kernel.Get<IResourceProvider>());
			Set("Data", kernel.Get<IDataProvider>());
			Set("UI", kernel.Get<UIManager>());
			Set("Map", kernel.Get<FenratroSceneManager>());
			Set("WorldPreLoader", kernel.Get<IWorldPreLoader>());
			Set("Input", kernel.Get<InputManager>());
			Set("Culler", kernel.Get<ICullingManager>());
			Set("World", kernel.Get<EntityWorld>());
			Set("EntityManager", kernel.Get<IEntityManager>());
			Set("PlayData", kernel.Get<GameData>());
			Set("Blackboard", kernel.Get<Artemis.Blackboard.BlackBoard>());
			Set("Event", kernel.Get<EventRouter>());
			Set("Audio", kernel.Get<IAudioManager>());
			Set("Teammates", kernel.Get<ITeammate>());
			Set("Achievement", kernel.Get<AchievementManager>());
			Set("NormalEventController", kernel.Get<NormalEventController>());
			Set("Character", kernel.Get<CharacterManager>());
			Set("Kernel", kernel);
			AnimatorEventPlayer.Initial(Game.Resource);
			var world = kernel.Get<EntityWorld>();
			world.InitializeAll(typeof(Game).Assembly);
			Hook(world.EntityManager, "AddedComponentEvent", "OnComponentAdd");
			Hook(world.EntityManager, "RemovedComponentEvent", "OnComponentRemove");
			Set("Time", kernel.Get<ITimeSystem>());
			Game.Updater.Frame.Add(world.Update);
			Game.Updater.Fixed.Add(Game.Input.Update);
			Game.Updater.Frame.Add(Game.Event.Update);
			Game.Updater.Frame.Add(Game.Time.Update);
			Game.Updater.Frame.Add(Game.Map.Update);
			Game.Updater.Frame.Add(Game.WorldPreLoader.Process);
			SceneManager.sceneLoaded += Call<Action<Scene, LoadSceneMode>>("OnStartSceneLoaded");
			Game.Achievement.LoadData();
		}

		public virtual void Dispose()
		{
			foreach (var dir in made.Concat(new[] { "RailStorage", "SaveData" }))
				if (Directory.Exists(Path.Combine(DataFolder, dir)))
					Directory.Delete(Path.Combine(DataFolder, dir), true);
			if (setting == null)
				File.Delete(Path.Combine(DataFolder, SystemSetting.FileName));
			else
				File.WriteAllText(Path.Combine(DataFolder, SystemSetting.FileName), setting);
			PlayerLoop.Reset();
		}

		// Unity's part: the main state machine of the prefab "FSM/MainStateMachine.prefab", from an empty state to the title
		protected static MainStateMachine MainFsm()
		{
			var go = new GameObject("MainStateMachine");
			go.SetActive(false);
			var fsm = go.AddComponent<MainStateMachine>();
			var empty = go.AddComponent<MainState>();
			var title = go.AddComponent<Title>();
			title.enabled = false;
			fsm.startState = empty;
			fsm.AddTransition(empty, MainStateMachine.TITLE, title);
			go.SetActive(true);
			Set("FSM", fsm);
			Game.Kernel.Inject(fsm);
			return fsm;
		}

		// Unity's part: what the "Main" scene holds (sky, vegetation, the camera rig with its effects, the player's body)
		protected static void MainScene()
		{
			var sky = new GameObject("Enviro").AddComponent<EnviroSky>();
			sky.moonCamera = new GameObject("MoonCamera").AddComponent<Camera>();
			sky.gameObject.AddComponent<GPUInstancer.GPUInstancerDetailManager>();
			sky.gameObject.AddComponent<AwesomeTechnologies.VegetationSystem>();
			sky.gameObject.AddComponent<AwesomeTechnologies.TouchReact.TouchReactSystem>();
			var camera = new GameObject("Camera").AddComponent<Camera>().gameObject;
			camera.AddComponent<PerLayerCulling>();
			camera.AddComponent<EnviroSkyRendering>();
			camera.transform.SetParent(new GameObject("CameraRig").AddComponent<com.ootii.Cameras.CameraController>().transform);
			var body = new GameObject("Player") { tag = GameConfig.PlayerTag };
			body.AddComponent<RootMotion.FinalIK.GrounderFBBIK>();
			new GameObject("ma00000").transform.SetParent(body.transform);
		}

		// The player as Loading creates it, in the "Main" scene
		protected static Entity CreatePlayer()
		{
			MainScene();
			Game.Character.Reset(Game.PlayData.Character);
			var player = Game.EntityManager.CreatePlayerEntity();
			Game.PlayerFSM = Game.PlayData.CreatePlayer(player, Game.Character[GameConfig.PlayerTag]);
			return player;
		}

		// A folder under data/ that the test writes, removed after it
		protected string Folder(params string[] path)
		{
			made.Add(Path.Combine(path));
			return Directory.CreateDirectory(Path.Combine(DataFolder, Path.Combine(path))).FullName;
		}

		protected static void Set(string name, object value)
		{
			var property = typeof(Game).GetProperty(name, BindingFlags.Public | BindingFlags.Static);
			if (property != null)
				property.SetValue(null, value);
			else
				typeof(Game).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}

		protected static T Call<T>(string method) where T : Delegate
		{
			return (T)Delegate.CreateDelegate(typeof(T), typeof(Game).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static));
		}

		static void Hook(object source, string eventName, string method)
		{
			var e = source.GetType().GetEvent(eventName);
			e.AddEventHandler(source, Delegate.CreateDelegate(e.EventHandlerType, typeof(Game).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static)));
		}

		// Starts the task on the frame loop, where its continuations run (xunit runs a test under its own context).
		protected static T Wait<T>(Func<Task<T>> start)
		{
			PlayerLoop.Frame();
			return Wait(start());
		}

		// Steps frames until the task ends.
		protected static T Wait<T>(Task<T> task)
		{
			Until(() => task.IsCompleted);
			return task.GetAwaiter().GetResult();
		}

		protected static void Until(Func<bool> done)
		{
			for (int i = 0; i < 500 && !done(); i++)
			{
				PlayerLoop.Frame();
				System.Threading.Thread.Sleep(2);
			}
			Assert.True(done(), "not done within 500 frames");
		}

		// data/ of the repository above the test program, or else above this source file
		static string FindData([System.Runtime.CompilerServices.CallerFilePath] string source = "")
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null || source != null; dir = dir?.Parent)
			{
				if (dir == null)
				{
					dir = new DirectoryInfo(Path.GetDirectoryName(source));
					source = null;
				}
				if (File.Exists(Path.Combine(dir.FullName, "Fenratro.slnx")))
					return Path.Combine(dir.FullName, "data");
			}
			throw new DirectoryNotFoundException("Fenratro.slnx");
		}
	}
}
