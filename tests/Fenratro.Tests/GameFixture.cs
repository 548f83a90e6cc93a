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
using Fenratro.FSM.Player;
using Fenratro.Features;
using Fenratro.Map;
using Fenratro.Mod;
using Fenratro.Resource;
using Fenratro.UI;
using Ninject;
using UnityEngine;
using UnityEngine.Audio;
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
			if (assets != null)
				UnityEngine.Object.DestroyImmediate(assets.gameObject);
			PlayerLoop.Reset();
		}

		// Unity's part: the main state machine of the prefab "FSM/MainStateMachine.prefab", from an empty state to the title
		protected static MainStateMachine MainFsm() => MainFsm<Title>(MainStateMachine.TITLE);

		// the same, from an empty state to a state T on the event
		protected static MainStateMachine MainFsm<T>(string to) where T : MainState
		{
			var go = new GameObject("MainStateMachine");
			go.SetActive(false);
			var fsm = go.AddComponent<MainStateMachine>();
			var empty = go.AddComponent<MainState>();
			var next = go.AddComponent<T>();
			next.enabled = false;
			fsm.startState = empty;
			fsm.AddTransition(empty, to, next);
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

		// Unity's part: the prefab "FSM/PlayerStateMachine" that Loading's CreatePlayer instantiates
		protected static PlayerStateMachine PlayerPrefab() => Prefab("FSM/PlayerStateMachine", new GameObject("PlayerStateMachine")).AddComponent<PlayerStateMachine>();

		// Unity's part: the assets that the resource provider hands out, by "Type:path"
		protected static Dictionary<string, UnityEngine.Object> Assets => (Dictionary<string, UnityEngine.Object>)typeof(ResourceManager).GetField("cache", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game.Resource);

		protected const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

		protected static object Field(object target, string name) => Find(target.GetType(), name).GetValue(target);

		protected static T Field<T>(object target, string name) => (T)Field(target, name);

		protected static void Field(object target, string name, object value) => Find(target.GetType(), name).SetValue(target, value);

		static FieldInfo Find(Type type, string name) => type.GetField(name, Any) ?? Find(type.BaseType, name);

		// prefabs are assets, not live objects: kept under an inactive holder, their copies come alive
		static Transform assets;

		protected static GameObject Prefab(string path, GameObject go)
		{
			if (assets == null)
			{
				assets = new GameObject("Prefabs").transform;
				assets.gameObject.SetActive(false);
			}
			go.transform.SetParent(assets);
			Assets["GameObject:" + path] = go;
			return go;
		}

		// Unity's part: the prefab "UI/Form/<T>.prefab", the form with its widgets; the test adds what its widgets hold
		protected static T FormPrefab<T>() where T : UIForm
		{
			return Fill(Prefab(string.Format(UIManager.FormPathFormat, typeof(T).Name), new GameObject(typeof(T).Name)).AddComponent<T>(), 2);
		}

		// Unity's part: a widget's fields hold their widgets, as UIManager fills a form without prefab
		protected static T Fill<T>(T component, int depth = 1) where T : UnityEngine.Component
		{
			typeof(UIManager).GetMethod("FillPlaceholders", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { component, depth });
			return component;
		}

		// Unity's part: the rows that a tip's prefab holds
		protected static void TipRows(UnityEngine.Component tip, int count)
		{
			var rows = Enumerable.Range(0, count).Select(i => Fill(new GameObject("WgTipCell").AddComponent<WgTipCell>())).ToList();
			rows.ForEach(row => row.transform.SetParent(tip.transform));
			Field(tip, "cells", rows);
		}

		// Unity's part: the hint form's prefab holds its icon and its message rows (an icon and a text each)
		protected static List<Transform> HintPrefab(int count = 1)
		{
			var hint = Game.UI.Open<UIHint>();
			var rows = new List<Transform>();
			for (int i = 0; i < count; i++)
			{
				var row = new GameObject("WgItemMsg").AddComponent<RectTransform>();
				row.SetParent(hint.transform);
				new GameObject("Icon").AddComponent<UnityEngine.UI.Image>().transform.SetParent(row);
				new GameObject("Text").AddComponent<UnityEngine.UI.Text>().transform.SetParent(row);
				rows.Add(row);
			}
			typeof(UIHint).GetField("sprites", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hint, new List<Sprite> { Sprite.Create(null, default, default) });
			typeof(UIHint).GetField("WgItemMsg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hint, rows);
			return rows;
		}

		// Unity's part: the "Audio/Audio" prefab with its mixer and sources, as the game's audio
		protected static AudioController AudioPrefab(AudioMixer mixer)
		{
			var audio = new GameObject("Audio").AddComponent<AudioController>();
			foreach (var field in typeof(AudioController).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
				if (field.FieldType == typeof(AudioMixer))
					field.SetValue(audio, mixer);
				else if (field.FieldType == typeof(AudioSource))
					field.SetValue(audio, new GameObject(field.Name).AddComponent<AudioSource>());
			Set("Audio", new AudioManager(Game.Resource, audio));
			return audio;
		}

		// Unity's part: the scene's camera rig
		protected static Camera CameraRig()
		{
			var rig = new GameObject("CameraRig").AddComponent<com.ootii.Cameras.CameraController>();
			var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
			camera.transform.SetParent(rig.transform);
			camera.transform.position = new Vector3(0, 2, -4);
			Set("CameraController", rig);
			return camera;
		}

		// Unity's part: the prefab "FSM/PlayerStateMachine" (go) with Idle and a state T the event leads to and back, the scene's player body; then Loading's CreatePlayer
		protected static PlayerStateMachine Player<T>(GameObject go, string to) where T : PlayerState
		{
			Assets["AnimatorOverrideController:Characters/Animator/J2PlayerOverride2.overrideController"] = new AnimatorOverrideController();
			var fsm = go.AddComponent<PlayerStateMachine>();
			go.AddComponent<Thrust>();
			var empty = go.AddComponent<EmptyState>();
			var idle = go.AddComponent<FSM.Player.Idle>();
			var next = go.AddComponent<T>();
			foreach (var state in go.GetComponents<PlayerState>())
				state.enabled = false;
			fsm.startState = empty;
			fsm.AddTransition(empty, PlayerStateMachine.FINISHED, idle);
			fsm.AddTransition(idle, to, next);
			fsm.AddTransition(next, PlayerStateMachine.FINISHED, idle);
			var body = new GameObject("Player") { tag = GameConfig.PlayerTag };
			body.AddComponent<Rigidbody>();
			body.AddComponent<CapsuleCollider>();
			body.AddComponent<WaterRipple>();
			var model = new GameObject("ma00000");
			model.AddComponent<Animator>();
			model.AddComponent<RootMotion.FinalIK.GrounderFBBIK>();
			model.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
			model.transform.SetParent(body.transform);
			Game.PlayData.PlayerPostioion = Vector3.zero;
			Game.Character.Reset(Game.PlayData.Character);
			Game.PlayerFSM = Game.PlayData.CreatePlayer(Game.EntityManager.CreatePlayerEntity(), Game.Character[GameConfig.PlayerTag]);
			Game.PlayerFSM.gameObject.SetActive(true);
			PlayerLoop.Frame();
			Game.Kernel.Inject(Game.PlayerFSM); // as Loading.OnLoadEnd
			Game.PlayerFSM.Resume();
			return Game.PlayerFSM;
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

		// What the game logs (Debug writes to the console) while it runs.
		protected static string Logged(Action run)
		{
			var log = new StringWriter();
			var console = Console.Out;
			Console.SetOut(log);
			try
			{
				run();
			}
			finally
			{
				Console.SetOut(console);
			}
			return log.ToString();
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
