/*
 * Boots the game before the first scene loads and then exposes every global subsystem through
 * static properties. Startup points native DLL lookup at a plugins folder, builds a Ninject kernel
 * from three binding modules, checks the platform, resolves the subsystems, registers per-frame
 * and fixed-step updates, and hooks scene loading. Scene handling has two stages: the "Start"
 * scene plays a logo video and then loads Main, and from then on OnSceneLoaded sets up the camera,
 * time source, graphics and main state machine. Save, load and return-to-title replace the
 * per-playthrough objects (GameData, Teammate, BlackBoard) and rebind them in the kernel, so later
 * injections, including into the FSM, receive the new instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using com.ootii.Cameras;
using com.ootii.Input;
using Artemis;
using Artemis.Blackboard;
using Artemis.Interface;
using Artemis.Manager;
using Ionic.Zip;
using Fenratro;
using Fenratro.Animation;
using Fenratro.Audio;
using Fenratro.Components;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using Fenratro.Map;
using Fenratro.Utility;
using Fenratro.Mod;
using Fenratro.Platform;
using Fenratro.Resource;
using Fenratro.UI;
using Newtonsoft.Json;
using Ninject;
using Ninject.Activation.Caching;
using Ninject.Syntax;
using TinyRocketGames.Perspective.VisibilityShader;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Assertions;


#pragma warning disable 0169
#pragma warning disable CS1998

namespace Fenratro
{
	/// <summary>
	/// Most properties are filled once in OnBeforeSceneLoad and read as null before then.
	/// CameraController and FSM are set in OnSceneLoaded. PlayData, Teammates and Blackboard are
	/// replaced during load and return-to-title.
	/// </summary>
	public static class Game
	{
		#region APIs
        [DllImport("user32.dll")]
        public static extern bool SetWindowText(IntPtr hwnd, string lpString);

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int AddDllDirectory(string lpPathName);

        /// <summary>
        /// Changes the process-wide DLL search path, so native plugins in that folder can be found
        /// by file name alone.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool SetDllDirectory(string lpPathName);

         #endregion

        /// <summary>
        /// Kernel is assigned only after all of the initial Get calls, so code that runs while
        /// those services are being resolved sees Game.Kernel as null.
        /// </summary>
        public static IKernel               Kernel          {get; private set;}
        public static IPlatform             Platform        {get; private set;}
		public static CameraController      CameraController{ get; private set; }
		public static GameObject            MainObject      {get; private set;}
		public static UIManager             UI              {get; private set;}
		public static IResourceProvider     Resource        {get; private set;}
		public static UpdaterManager        Updater         {get; private set;}
		public static EventRouter           Event           {get; private set;}
		public static FenratroSceneManager     Map             {get; private set;}
		public static IWorldPreLoader       WorldPreLoader  {get; private set;}
		public static InputManager          Input           {get; private set;}
		public static IDataProvider         Data            {get; private set;}
		/// <summary>
		/// ClearDataAsync sets this to null, and ReturnTitle and LoadDataAsync replace it. Code
		/// that keeps its own reference ends up holding the old instance, which is why those paths
		/// also rebind GameData in the kernel.
		/// </summary>
		public static GameData              PlayData        {get; private set;}
        public static CharacterManager      Character       {get; private set;}
        public static ICullingManager       Culler          {get; private set;}
		/// <summary>
		/// On save, its int-valued entries are copied into PlayData.Flag. ClearDataAsync empties it
		/// and swaps in a new instance.
		/// </summary>
		public static BlackBoard            Blackboard      {get; private set;}
		/// <summary>
		/// Created from a prefab the first time OnSceneLoaded gets past its early returns. It stays
		/// null if the prefab does not load.
		/// </summary>
		public static MainStateMachine      FSM             {get; private set;}

		[Obsolete("即將封裝")]
		public static PlayerStateMachine    PlayerFSM       {get; set;}
		public static AchievementManager    Achievement     {get; private set;}
		public static NormalEventController NormalEventController {get; private set;}
		public static ITeammate	            Teammates	    {get; private set;}
		public static IAudioManager         Audio           {get; private set;}
		public static SystemSetting         Setting         {get; private set;}
		public static ITimeSystem           Time            {get; private set;}
		public static IEntityManager        EntityManager   {get; private set;}
		public static IModManager			Mod				{get; private set;}

		/// <summary>
		/// Ticked every frame through Updater. ClearDataAsync also updates it once directly so a
		/// component removal takes effect straight away.
		/// </summary>
		private static EntityWorld          World;
        /// <summary>
        /// Only created when the Start scene has no main camera. It is destroyed when Main loads.
        /// </summary>
        private static GameObject           tempCamera;

		/// <summary>
		/// Unity calls this once per launch, before the first scene loads, because of the
		/// attribute.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void OnBeforeSceneLoad()
		{
            // Built from the current working directory, not from the executable's location.
            var path = Path.Combine(Environment.CurrentDirectory, "J2_Data", "Plugins");
			Logger.Log("CurrentDirectory = " + Environment.CurrentDirectory);
			Logger.Log("AddDirectory = "     + path );

			SetDllDirectory(path);
            if (File.Exists(GameConfig.ConfigName))
            {
                JsonConvert.DeserializeObject<GameConfig>(File.ReadAllText(GameConfig.ConfigName));
            }
			
            // When Unity raises its low-memory event, MemoryInfo logs the profiler figures.
            Application.lowMemory += MemoryInfo;
            // Makes failed Unity assertions throw exceptions instead of only logging them.
            Assert.raiseExceptions = true; 

			Logger.Log("OnBeforeSceneLoad");

            Logger.Log("ShowSystemInfo");
            ShowSystemInfo();

            // Every Get below resolves against the bindings that these three modules register.
            var kernel = new StandardKernel(
                new MonoBehaviourBindingModule(),
                new FenratroGlobalBindingModule(),
                new BattleBindingModule());

            MainObject	    = kernel.Get<GameObject>(GameConfig.MainGameObjectName);
			Setting         = kernel.Get<SystemSetting>();
            Platform        = kernel.Get<IPlatform>();

            // A false return from Initialize and an exception from it both end in the catch, which
            // logs and quits. Application.Quit does not stop execution at once, so the return is
            // what prevents any further subsystem from being resolved.
            try{
                // 驗證遊戲
                if (Platform == null || !Platform.Initialize())
                {
                    Logger.LogError("遊戲驗證沒過，關閉遊戲");
                    throw new Exception("遊戲驗證失敗");
                }
            }
            catch (Exception e){
                Logger.LogError(e);
                Application.Quit();
                return;
            }

            Mod             = kernel.Get<IModManager>();
            Updater         = kernel.Get<UpdaterManager>();
            Resource        = kernel.Get<IResourceProvider>();
			Data		    = kernel.Get<IDataProvider>();
			UI			    = kernel.Get<UIManager>();
			Map			    = kernel.Get<FenratroSceneManager>();
			WorldPreLoader  = kernel.Get<WorldPreLoader>();
			Input           = kernel.Get<InputManager>();
			Culler          = kernel.Get<ICullingManager>();
			World	        = kernel.Get<EntityWorld>();
            EntityManager   = kernel.Get<IEntityManager>();
            PlayData        = kernel.Get<GameData>();
            Blackboard      = kernel.Get<BlackBoard>();
            Event           = kernel.Get<EventRouter>();
            Audio	        = kernel.Get<IAudioManager>();
            Teammates       = kernel.Get<ITeammate>();
            Achievement     = kernel.Get<AchievementManager>();
            NormalEventController = kernel.Get<NormalEventController>();
            Character       = kernel.Get<CharacterManager>();
            Kernel = kernel;

            // GetActiveWindow returns zero when this thread has no active window, and the caption
            // is then skipped. Errors from the native calls are logged rather than ending startup.
            try
            {
                IntPtr windowPtr = GetActiveWindow();
                if (windowPtr != IntPtr.Zero)
                {
                    SetWindowText(windowPtr, string.Concat(GameConfig.GameVersion, GameConfig.GamePlatform));
                    UnityEngine.Debug.Log(GameConfig.GameVersion + GameConfig.GamePlatform);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex);
            }
            // Has to come after Resource is resolved, since the player is handed that provider.
            AnimatorEventPlayer.Initial(Resource);

            // Registers the entity systems found in this assembly with the Artemis world.
            World.InitializeAll(Assembly.GetExecutingAssembly());

            // Every component added or removed from now on is forwarded to
            // IGameComponent.OnEnabled or OnDisabled.
            World.EntityManager.AddedComponentEvent    += OnComponentAdd;
			World.EntityManager.RemovedComponentEvent  += OnComponentRemove;

            Time = kernel.Get<ITimeSystem>();

            // The world, events, time, map and preloader tick once per rendered frame. Input runs
            // on the fixed physics step instead.
            Updater.Frame.Add(World.Update);
            Updater.Fixed.Add(Input.Update);
            Updater.Frame.Add(Event.Update);
            Updater.Frame.Add(Time.Update);
            Updater.Frame.Add(Map.Update);
            Updater.Frame.Add(WorldPreLoader.Process);

			// Only the start handler is attached here. It swaps itself for OnSceneLoaded once the
			// Start scene arrives.
			SceneManager.sceneLoaded += OnStartSceneLoaded;
            var windowSizeX = Setting.WindowSizeX;
            var windowSizeY = Setting.WindowSizeY;
            // Applies a floor of 640x480. For example, a setting of 800x400 becomes 800x480, and
            // 1920x1080 stays as it is.
            var maxX = Mathf.Max(640f, windowSizeX);
			var maxY = Mathf.Max(480f, windowSizeY);
			var x = (int)maxX;
			var y = (int)maxY;
			Screen.SetResolution(x, y, Setting.FullScreen);

            Achievement.LoadData();

            // Runs right after startup so asset bundles and garbage left over from initialisation
            // are freed before gameplay.
            UnloadInternal();

            //关闭鼠标   Cursor
            Cursor.lockState = CursorLockMode.Locked;
		}
		/// <summary>
		/// Unloads asset bundles through Resource, then forces a collection of each generation from
		/// 0 up to GC.MaxGeneration. After each pass it waits for finalizers, so objects released
		/// by finalizers can be reclaimed by a later pass. Resource must already be set.
		/// </summary>
		public static void UnloadInternal()
		{
			// Resource.Unload Asset bundle 卸載
			Resource.Unload();

			// start full collection with compaction
			for (int i = 0; i <= GC.MaxGeneration; i++)
			{
				// collect all generations
				GC.Collect(i, GCCollectionMode.Forced);
				// wait for finalizers to remove any references 
				GC.WaitForPendingFinalizers();
			}
		}

		/// <summary>
		/// Writes the hardware and OS details to the log in a single call, once, at startup.
		/// </summary>
		private static void ShowSystemInfo()
		{
			Logger.Log(
			SystemInfo.deviceModel,
            SystemInfo.deviceName,
            SystemInfo.deviceType,
            SystemInfo.deviceUniqueIdentifier,
            SystemInfo.graphicsDeviceID,
            SystemInfo.graphicsDeviceName,
            SystemInfo.graphicsDeviceVendor,
            SystemInfo.graphicsDeviceVendorID,
            SystemInfo.graphicsDeviceVersion,
            "GraphicsMemorySize = " 	  + SystemInfo.graphicsMemorySize,
            "GraphicsShaderLevel = "      + SystemInfo.graphicsShaderLevel,
            "MaxTextureSize = "           + SystemInfo.maxTextureSize,
            "NpotSupport = "              + SystemInfo.npotSupport,
            "OperatingSystem = "          + SystemInfo.operatingSystem,
            "ProcessorCount = "           + SystemInfo.processorCount,
            "ProcessorType = "            + SystemInfo.processorType,
            "SystemMemorySize = "         + SystemInfo.systemMemorySize);

		}

		/// <summary>
		/// Logs an error-level marker followed by the Mono heap and allocator sizes that the
		/// Profiler reports in bytes.
		/// </summary>
		public static void MemoryInfo()
		{
			Logger.LogError("Low Memory");
            Logger.Log(
            "HeapSize = "                    + Profiler.GetMonoHeapSizeLong(),
            "UsedSize = "                    + Profiler.GetMonoUsedSizeLong(),
            "TempAllocatorSize = "           + Profiler.GetTempAllocatorSize(),
            "TotalAllocatedMemory = "        + Profiler.GetTotalAllocatedMemoryLong(),
            "TotalReservedMemory = "         + Profiler.GetTotalReservedMemoryLong(),
            "TotalUnusedReservedMemory = "   + Profiler.GetTotalUnusedReservedMemoryLong());
		}

		/// <summary>
		/// Only leaves a log marker showing the first scene has finished loading.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
		private static void OnAfterSceneLoad()
		{
			Logger.Log("OnAfterSceneLoad");
		}

		/// <summary>
		/// Handles the Start scene only. If there is no main camera, it creates a fallback camera
		/// with a listener, swaps itself for OnSceneLoaded, and spawns the persistent river. It
		/// then plays the logo video with skipping disabled, and when the video ends it shows a
		/// loading mask and loads Main asynchronously. Any other scene goes straight to
		/// OnSceneLoaded, and this handler stays subscribed until Start is seen.
		/// </summary>
		private static void OnStartSceneLoaded(Scene scene, LoadSceneMode mode)
		{
			if(scene.name == "Start")
			{
                if (Camera.main == null)
                {
                    tempCamera = new GameObject();
                    tempCamera.AddComponent<Camera>();
                    tempCamera.AddComponent<AudioListener>();
                    tempCamera.name = "TempCamera";
                }
                // Unsubscribing first means the Start handling runs at most once. The later load
                // of Main then reaches OnSceneLoaded through the new subscription.
                SceneManager.sceneLoaded -= OnStartSceneLoaded;
				SceneManager.sceneLoaded += OnSceneLoaded;

                //加入背景河流
                var bigMapRiver = MonoBehaviour.Instantiate(Resources.Load("BigMapRiver") as GameObject) as GameObject;
				bigMapRiver.name = "BigMapRiver";
				// Keeps the river alive across every later scene load, including Main.
				UnityEngine.Object.DontDestroyOnLoad(bigMapRiver);

				// show logo video
				var uiVideo = UI.Open<UIVideo>();
				uiVideo.Play(GameConfig.LogoVideo, false, () =>{

                    uiVideo.Close();
                    // The mask covers the screen while Main loads. OnSceneLoaded closes it when
                    // Main arrives.
                    UI.ShowMask(GameConfig.LoadingImage[4], true, false);
                    Resource.LoadSceneAsync("Assets/Main.unity");

                });
				// Returning here keeps OnSceneLoaded from processing the Start scene itself.
				return;
			}

            OnSceneLoaded(scene, mode);
        }

        /// <summary>
        /// Runs for every scene loaded after Start and checks a series of gates in order. Nothing
        /// happens when IsLoadAll is off, and AppearanceEditor scenes are ignored. Main and terrain
        /// scenes get their own setup. Once PlayerFSM exists, the camera, time, FSM and title logic
        /// below are skipped for every later load.
        /// </summary>
        private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
		{
            if(!GameConfig.IsLoadAll)
            {
                return;
            }
			if(scene.name.StartsWith("AppearanceEditor")) return;

			// Lowers the priority of background asset loading for all scenes loaded after this
			// point.
			Application.backgroundLoadingPriority = ThreadPriority.BelowNormal;

			if (scene.name == "Main")
            {
                // The fallback camera from the Start scene is removed here.
                if (tempCamera)
                {
                    UnityEngine.Object.DestroyImmediate(tempCamera.gameObject);
                }
                
				// Closes the mask opened after the logo video. The null check covers the case
				// where no mask is open.
				UI.Get<UIMask>()?.Close();

                // Reapplies the same 640x480 floor used at startup.
                var windowSizeX = Setting.WindowSizeX;
                var windowSizeY = Setting.WindowSizeY;
                var maxX        = Mathf.Max(640f, windowSizeX);
                var maxY        = Mathf.Max(480f, windowSizeY);
                var x           = (int)maxX;
                var y           = (int)maxY;
                Screen.SetResolution(x, y, Setting.FullScreen);

				// Switches the cursor from the Locked mode set at startup to Confined, so it can
				// move but stays inside the window.
				Cursor.lockState = CursorLockMode.Confined;

                // I don't like environment moon
                var enviroSky = UnityEngine.Object.FindObjectOfType<EnviroSky>();
                // The moon flag is cleared immediately and again 0.1 seconds later, when the moon
                // camera's object is also destroyed.
                if (enviroSky)
                {
                    enviroSky.skySettings.renderMoon = false;
                    var t = new Fenratro.Utility.Timer(0.1f, () =>
                    {
                        enviroSky.skySettings.renderMoon = false;
                        enviroSky.moonCamera.gameObject.DestoryImmediate();
                    });
                    t.Start();
                }
            }
            

            // 地表物件可能有多個 Terrain 透過 GetComponentInChildren 只能取第一個
            if (scene.name == "GlobeTreeForTerrain")
            {
                // Checks every root object and every Terrain beneath it, since a single root can
                // hold several terrains.
                var objects = scene.GetRootGameObjects();
                foreach (GameObject gameObject in objects)
                {
                    var terrains = gameObject.GetComponentsInChildren<Terrain>();
                    foreach (Terrain terrain in terrains)
                    {
                        // Adds the component only if it is missing, so the same terrain is not
                        // given two copies.
                        terrain.gameObject.AddComponentIfNotExist<IOCterrain>();
                    }

                    // Every direct child of a root whose name contains ForbiddenBorder becomes a
                    // trigger box whose EndOfWorld watches for the player tag.
                    if(gameObject.name.Contains("ForbiddenBorder"))
                    {
						for (int i = 0; i < gameObject.transform.childCount ; ++i)
						{
							var border		  = gameObject.transform.GetChild(i);
							BoxCollider box   = border.gameObject.AddComponentIfNotExist<BoxCollider>();
							EndOfWorld eow    = border.gameObject.AddComponent<EndOfWorld>();
							box.isTrigger     = true;
							eow.detectTag     = GameConfig.PlayerTag;
						}
                    }
                }
            }

            // Once a player state machine exists, further scene loads only get the scene-specific
            // setup above.
            if (PlayerFSM)
            {
                return;
            }
            
            if (Camera.main != null)
            {
                Culler.CullingCamera = Camera.main;
                // Turns the perspective controller in the main camera's hierarchy on or off to
                // match the post-processing setting.
                Camera.main.transform.root.GetComponentInChildren<PerspectiveController>().enabled = Setting.Graphics.PostProcessing.PerspectiveCamera;
            }

            CameraController = UnityEngine.Object.FindObjectOfType<CameraController>();
            // Without a CameraController the method stops here, before the FSM is created and
            // before any title or loading event is sent.
            if (CameraController == null)
            {
                return;
            }

            // The camera rig's own AudioListener is disabled.
            var al = CameraController.GetComponentInChildren<AudioListener>();
            if (al)
            {
                al.enabled = false;
            }

            if (GameConfig.OpenDebugTools)
            {
                MainObject.AddComponentIfNotExist<DebugTools>();
                MainObject.AddComponentIfNotExist<FPSConsole>();
				MainObject.AddComponentIfNotExist<DepthCameraDebug>();
                MainObject.AddComponentIfNotExist<PreloadConsole>();
            }

            // Only these four scene names get the time source, graphics settings, volume cap and
            // camera input setup.
            if (scene.name == "MainBigMap01" 
				|| scene.name == "Main"
				|| scene.name == "AllIn_MainBigMap01"
                || scene.name == "Main2")
			{
				// A TOD_Sky takes priority as the time provider. If there is none, an EnviroSky is
				// used instead, and Time is left disabled.
				var sky = UnityEngine.Object.FindObjectOfType<TOD_Sky>();
                if (sky)
                {
                    Time.SetTimeProvider(new TODTimeProvider(sky));
                }
                else
                {
                    var enviroSky = UnityEngine.Object.FindObjectOfType<EnviroSky>();
                    if(enviroSky){
                        Time.SetTimeProvider(new EnviroTimeProvider(enviroSky));
                        Time.Enabled = false;
                    }
                }
                new GraphicsSettingController()
                {
                    Model = Setting.Graphics
                }.ApplySetting();

                // Caps voice volume at 80. A stored 95 becomes 80, while 60 is left unchanged.
                if(Setting.VoiceVolume > 80f){ Setting.VoiceVolume = 80f; }

                var iis = CameraController.InputSource as UnityInputSource;
				if(iis)
				{
                    bool follow = Setting.CameraFollowCursor;
					// Sets the input source's ViewActivator to 0 when the camera follows the
					// cursor and to 2 otherwise.
					iis.ViewActivator = follow ? 0 : 2;
				}

            }

            

            if (FSM == null)
            {
                var fsmPrefab = Resource.Load<GameObject>("FSM/MainStateMachine.prefab");
                
                if(fsmPrefab)
                {
                    FSM = UnityEngine.Object.Instantiate(fsmPrefab).GetComponent<MainStateMachine>();
                    // Instantiate bypasses the kernel, so the FSM's dependencies are filled in
                    // with an explicit Inject call.
                    Kernel.Inject(FSM);
                }
            }

            // Any scene whose name starts with "All" turns IsAssetBundleLoadScene off for the rest
            // of the run, because the flag is never set back here.
            if(scene.name.StartsWith("All"))
            {
                GameConfig.IsAssetBundleLoadScene = false;
            }

			// With both asset-bundle flags on and "Main" in the scene name, the game goes to the
			// title screen if the platform lists at least one save file, and otherwise starts a
			// new game. In every other case it goes straight to LOADING.
			if(GameConfig.IsResourcesLoadFromAssetBundle 
				&& GameConfig.IsAssetBundleLoadScene
				&& scene.name.Contains("Main"))
			{
                if (Platform.ListFile().Count > 0)
                {
                    FSM.SendEvent("TITLE");
                }
                else
                {
                    NewGame(GameConfig.CanSkipFirstOpening);
                }
			}else{
				FSM.SendEvent(MainStateMachine.LOADING);
			}
			
			// call shader to forced render
			Shader.SetGlobalInt("_DisableDithering", 0);
        }



        /// <summary>
        /// Opens character creation and does all the real work when that window closes. It stops
        /// the music and ambient sound, marks a video as playing, freezes game time, and reuses or
        /// opens the video UI. It then plays the opening video with the given skip flag, and when
        /// the video ends it makes sure a save folder exists and sends LOADING.
        /// </summary>
        public static void NewGame(bool canSkipOpening)
        {
            UI.Open<UICreatePlayer>().OnClose += () =>
            {
                Audio.StopAllBGM();
                Audio.PlaySystemAmbient(false);
                // true for disable voice clip cut
                Audio.SetPlayingVideo(true);
                PlayData.TimeFreezed = true;
                var uiVideo = UI.Get<UIVideo>();
                if (uiVideo == null)
                {
                    uiVideo = UI.Open<UIVideo>();
                }
				uiVideo.Play(GameConfig.OpeiningVideo, canSkipOpening, () => {
                    uiVideo.Close();
                    // Check directory exist
                    if(!Directory.Exists(Path.GetDirectoryName(GameConfig.GetSaveFilePath(SaveType.Fast, 0))))
                    {
                        // Creates the SaveData folder when the directory of fast-save slot 0 does
                        // not exist yet.
                        Directory.CreateDirectory("SaveData");
                    }

                    FSM.SendEvent(MainStateMachine.LOADING);
                });
            };
        }

		/// <summary>
		/// Takes the game back to the title screen. It disables time, covers the screen, hides the
		/// player, unloads scenes and clears all playthrough data. It then builds a fresh GameData
		/// and Teammate, rebinds both, and finally re-injects the FSM and sends TITLE.
		/// </summary>
		public static async void ReturnTitle()
		{
			Logger.Log("ReturnTitle");
			Time.Enabled = false;
            Data.GetString("Deleting");

            // Reuses a mask that is already open, and otherwise shows a new one with a random
            // loading image.
            var uiMask = UI.Get<UIMask>() ?? UI.ShowMask(GameConfig.LoadingImage.Random(), true);

            HidePlayer(true);

            Map.UnloadAllSceneImmediately();
			
			await ClearDataAsync();
            // new games
            PlayData = new GameData();
            // The character manager is reset against the new GameData's character.
            Character.Reset(PlayData.Character);
            // Rebinding means any later Get or Inject of GameData receives this new instance.
            Kernel.Rebind<GameData>().ToConstant(PlayData);

            Teammates = new Teammate(EntityManager, Event, PlayData);
            Kernel.Rebind<ITeammate>().ToConstant(Teammates).InSingletonScope();

            // Ninject's record of activated instances is cleared after the rebinds.
            Kernel.Components.Get<IActivationCache>().Clear();

            
            uiMask.Close();

            // Returns to Unity's main thread before touching the FSM, which is a Unity object.
            await AsyncTools.ToMainThread();
            if(FSM != null)
            {
                Kernel.Inject(FSM);
                FSM.SendEvent("TITLE");
            }
		}

		/// <summary>
		/// The culler is disposed before the quit request is made.
		/// </summary>
		public static void ExitGame()
		{
			Logger.Log("離開遊戲 !!");
			Culler.Dispose();
            Application.Quit();
		}

		/// <summary>
		/// Forwards to the component's own hook only when it implements IGameComponent. Other
		/// components are ignored.
		/// </summary>
		private static void OnComponentAdd(Entity entity, IComponent component)
		{
			var gamecomp = component as IGameComponent;
			gamecomp?.OnEnabled(entity);
		}

        private static void OnComponentRemove(Entity entity, IComponent component)
        {
            var gamecomp = component as IGameComponent;
            gamecomp?.OnDisabled(entity);
        }

        #region Save / Load --

        /// <summary>
        /// Drops any AutoSave that starts while another is still running. Both the success path and
        /// the failure path reset it.
        /// </summary>
        private static bool isSaving;
        /// <summary>
        /// Always writes to slot 1. Every type except Manual shows a loading panel while saving.
        /// Afterwards, when showUI is true, it can show a notice combining a message with the save
        /// type's display name.
        /// </summary>
        public async static void AutoSave(SaveType type, bool syncPlayerPosition = true, bool showUI = true)
		{
            if (isSaving) return;
            isSaving = true;
            int index = 1;
            UILoading uILoading = null;
            if (type != SaveType.Manual)
            {
                string text = "儲 存 中..";
                text = Data.GetString("Saving");
                uILoading = UI.ShowLoading(text);
            }
            try
            {
                await Save(index, type, syncPlayerPosition);
                isSaving = false;
                if (uILoading != null)
                {
                    uILoading.Close();
                }
                if(showUI){
                    UINotice uINotice = UI.Open<UINotice>();
                    if (uINotice)
                    {
                        uINotice.SetContent(string.Empty);
                        uINotice.Show();
                        string content = "已存檔";
                        content = Data.Get<StringTableItem>("SaveGameMessage")?.StringValue;
                        // The key is "SaveType" followed by the enum name, so SaveType.Fast looks
                        // up "SaveTypeFast". The content is only set when that entry exists.
                        string text2 = Data.Get<StringTableItem>("SaveType" + type.ToString("g"))?.StringValue;
                        if (text2 != null)
                        {
                            uINotice.SetContent(content + " : " + text2);
                        }
                        uINotice.Hide();
                    }
                }
                
            }
            catch (Exception ex)
            {
				isSaving = false;
                Logger.LogError("AuteSaveFail  :  " + ex);
            }
        }
        /// <summary>
        /// Gathers the whole session into PlayData and writes it through the platform. That covers
        /// a screenshot, the player's position, play time, teammates, unlocked teleporters and
        /// nicknames, NPC and event-cube state, and integer flags. It returns a TitleSave summary
        /// built from the same data, and the mod information is stamped on just before writing.
        /// </summary>
        public async static Task<TitleSave> Save(int index, SaveType type, bool syncPlayerPosition = true)
		{
            // The screenshot is stored in PlayData as a Base64 PNG together with its size. The
            // texture is destroyed straight after encoding.
            var screenShot = ScreenShot();

            PlayData.ScreenShotSize = new Vector2(screenShot.width, screenShot.height);
            PlayData.ScreenShot = Convert.ToBase64String(screenShot.EncodeToPNG());
            Fenratro.Utility.Extensions.Destroy(screenShot);

			var file = GameConfig.GetSaveFilePath(type, index );
			string path = System.IO.Path.GetDirectoryName(file);
			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			if(syncPlayerPosition)
			{
				var player = PlayerFSM.Player;
				PlayData.PlayerDirection = player.transform.eulerAngles.y;
				PlayData.PlayerPostioion = player.transform.position ;
			}

			// Adds the time since the last checkpoint and then resets the checkpoint. For example,
			// with StartTime at 10:00 and a save at 10:30, TotalTime grows by 30 minutes, and a
			// later save counts only the time after 10:30.
			var delta = DateTime.Now - PlayData.StartTime;
			PlayData.TotalTime += delta;
			PlayData.StartTime = DateTime.Now;

            // The teammate list is rebuilt from scratch on every save, as are the teleporter and
            // nickname lists below.
            PlayData.Teammates = new List<string>( Teammates.GetAllEntityId() );

            PlayData.AvailableTeleporters.Clear();
            foreach (var item in Data.Get<TeleporterItem>())
            {
                if(item.Value.isAvailable)
                {
                    PlayData.AvailableTeleporters.Add(item.Key);
                }
            }

            PlayData.AvailableNicknames.Clear();
            foreach (var item in Data.Get<NicknameItem>())
            {
                if (item.Value.isAvailable)
                {
                    PlayData.AvailableNicknames.Add(item.Key);
                }
            }

            PlayData.NpcEntitiesSaveData.Clear();
			PlayData.EventCubeEntitiesSaveData.Clear(); 
			// NPCs with an empty id are skipped. An NPC whose save returns null is logged and left
			// out.
			foreach (var entity in EntityManager.GetEntities(EntityType.NPC))
			{
				if(entity != null)
				{
					var npc = entity.GetComponent<NpcObjectComponent>();
					string entityId = string.Empty;
					entityId = npc.Npc.Id;

					if (!string.IsNullOrEmpty(entityId))
					{
						var result = entity.Save(PlayData);
						if (result == null)
						{
							Logger.LogError("Save Npc ID : " + entityId + " error");
							continue;
						}

						// Several entities can share an id, so each id maps to a list and results
						// are appended to it.
						if (!PlayData.NpcEntitiesSaveData.ContainsKey(entityId))
						{
							PlayData.NpcEntitiesSaveData.Add(entityId, new List<EntitySaveData>());
						}
						PlayData.NpcEntitiesSaveData[entityId].Add(result);
					}
				}
			}

			var eventcubes = EntityManager.GetComponents<EventCubeObjectComponent>();
			foreach(var eventCube in eventcubes)
			{
				if(eventCube == null) continue;

				var entity = eventCube.Owner;
				string entityId = string.Empty;
				entityId = eventCube.EventCube.Id;

				var result = entity.Save(PlayData);
				if (result == null)
				{
					Logger.LogError("Save EventCube ID : " + entityId + " error");
					continue;
				}

				if (!PlayData.EventCubeEntitiesSaveData.ContainsKey(entityId))
				{
					PlayData.EventCubeEntitiesSaveData.Add(entityId, new List<EntitySaveData>());
				}
				PlayData.EventCubeEntitiesSaveData[entityId].Add(result);
			}

			PlayData.Flag.Clear();
			// Only int-valued blackboard entries are saved. Values of any other type are left out
			// of the file.
			foreach (var pair in Blackboard.EntryList())
			{
				if (pair.Value is int)
				{
					PlayData.Flag.Add(pair.Key, (int)pair.Value);
				}
			}

            // Only this summary is returned, while the file written below contains the full
            // PlayData.
            var save = new TitleSave()
            {
                ScreenShot          = PlayData.ScreenShot,
                ScreenShotSize      = PlayData.ScreenShotSize,
                TotalTime           = PlayData.TotalTime,
                DaysFromBeginning   = PlayData.DaysFromBeginning,
                TrackedQuestID      = PlayData.Quest.TrackedQuestID,
                Quest               = PlayData.Quest,
                Hearsay             = PlayData.Hearsay,
                Difficulty          = PlayData.Difficulty,
                
            };

            ModInfo currentMod = Mod.GetCurrentModInfo();
            PlayData.ModName = currentMod.Name;
			PlayData.ModId = currentMod.Id;
            await Platform.SaveFileAsync(PlayData, file);

            return save;
        }

        /// <summary>
        /// Builds the slot path under the current mod's folder and hands it to LoadAsync.
        /// </summary>
        public static void Load(int index, SaveType type)
		{
            var modPath = Mod.GetCurrentModPath();
			LoadAsync(GameConfig.GetSaveFilePath(type, index, modPath));
		}

		/// <summary>
		/// Does nothing beyond logging an error if the file is missing. With no player yet, such as
		/// from the title screen, it only loads the data. During play it quits the current game,
		/// hides the player, clears and reloads the data, puts the player back at the saved
		/// position, and restarts the session clock.
		/// </summary>
		public static async void LoadAsync(string path)
		{
            if (Platform.IsSaveFileExist(path))
            {
                Logger.Log("Load 開始  ");
                if (PlayerFSM == null)
                {
                    await LoadDataAsync(path);
                }
                else
                {
                    FSM.QuitGame();
                    HidePlayer(true);

                    await ClearDataAsync();
                    await LoadDataAsync(path);

                    HidePlayer(false);

                    // Resetting the clock means the saved TotalTime only grows by time played
                    // after this load.
                    PlayData.StartTime = DateTime.Now;
                }
            }
            else{
                Logger.LogError(string.Format("File does not exist : {0}", path));
            }
		}

		/// <summary>
		/// Renders the main camera into a 635x360 render texture with HDR on and any blur effect
		/// off. It copies the pixels into an RGB24 texture, then restores the camera, the active
		/// target, HDR and the blur. The caller owns the returned texture, and Save destroys it
		/// after encoding.
		/// </summary>
		public  static Texture2D ScreenShot()
		{
			var view = Camera.main;

			// save old setting
			var oldAllowHDR 		= view.allowHDR;
			var oldEffect 			= Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();

			// load setting
			view.allowHDR = true;
			if(oldEffect != null){oldEffect.enabled = false;}

			var rect	  = new Rect(0, 0, 635, 360);
			var renderTex = new RenderTexture((int)rect.width, (int)rect.height, 0);
			view.targetTexture = renderTex;
			view.Render();

			// ReadPixels reads from the active render texture, so the target has to be made active
			// before the read.
			RenderTexture.active = renderTex;

			Texture2D screenShot = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
			screenShot.ReadPixels(rect, 0, 0);// //可以選擇抓取螢幕的大小範圍
			screenShot.Apply();
			UnityEngine.Object.Destroy(renderTex);

			// Clearing the target lets the camera render to the screen again.
			view.targetTexture = null;
			RenderTexture.active = null;

			// recovery setting
			view.allowHDR 	= oldAllowHDR;
			if(oldEffect != null){oldEffect.enabled = true;}

			return screenShot;
		}

		/// <summary>
		/// Does nothing when there is no player. Hiding turns gravity off, zeroes the velocity and
		/// moves the player far below the map. Unhiding places the player one unit above the saved
		/// position, facing the saved yaw, with gravity back on.
		/// </summary>
		private static void HidePlayer(bool hide)
		{
            if (PlayerFSM != null && PlayerFSM.Player != null)
            {
                if(!hide)
                {
                    PlayerFSM.Player.transform.position    = PlayData.PlayerPostioion + Vector3.up;
                    PlayerFSM.Player.transform.eulerAngles = new Vector3(0, PlayData.PlayerDirection, 0);
                    PlayerFSM.Player.GetComponentInChildren<Rigidbody>().useGravity = true;
                }
                else
                {
                    PlayerFSM.Player.GetComponentInChildren<Rigidbody>().useGravity = false;
                    PlayerFSM.Player.GetComponentInChildren<Rigidbody>().velocity = Vector3.zero;
                    PlayerFSM.Player.transform.position = new Vector3(0, -500, 0);
                }
            }

        }

		/// <summary>
		/// Contains no await, so it runs to completion synchronously. PlayData and Teammates are
		/// left null until the caller sets them again.
		/// </summary>
		private static async Task ClearDataAsync()
		{
			// stop timer before clear data
			Time.ClearTimeTable();

			// The player's avatar and character data are removed, but the player entity itself is
			// kept.
			var player = EntityManager.GetPlayerEntity();
			if(player != null)
			{
				var avatarComponent = player.GetComponent<Features.Wearing.AvatarComponent>();
                avatarComponent?.RemoveCharacterData();

				// dispose character data component
				player.RemoveComponent<CharacterData>();

				// Updating the world here makes the CharacterData removal take effect, so
				// OnDisabled runs before the other entities are deleted.
				World.Update();
			}
            // Deletes the entities of every EntityType except PLAYER, TERRAIN, NAVMESH and DTHING.
            var enums = EnumCacheFor<EntityType>.Members;
            for (int i = 0; i < enums.Count; i++)
            {
                EntityType item = enums[i].value;
                switch (item)
                {
                    case EntityType.PLAYER:
                        continue;
                    case EntityType.TERRAIN:
                        continue;
                }

                switch (item)
                {
                    case EntityType.NAVMESH:
                        continue;
                    case EntityType.DTHING:
                        continue;
                }

                EntityManager.DeleteEntities(item);
            }

			// The old instances are released from the kernel before they are replaced.
			Kernel.Release(PlayData); 
            Kernel.Release(Teammates);
            Kernel.Release(Blackboard);

            // The entries are cleared before the swap, so anything still holding the old board
            // finds it empty.
            Blackboard.EntryList().Clear();
			Blackboard = new BlackBoard();

            PlayData = null;
            Teammates = null;

			// Reloads the data tables from the text configs, so changes made during the previous
			// session are discarded.
			Data.Reset(Resource, "Config/TextFiles/");

            Kernel.Rebind<BlackBoard>().ToConstant(Blackboard).InSingletonScope();
            
			

        }

        /// <summary>
        /// Clears the activation cache, loads GameData from the file, and builds a Teammate on top
        /// of it. It rebinds both, re-injects the FSM, resets the FSM's events and sends LOADING.
        /// FSM must already exist.
        /// </summary>
        private static async Task LoadDataAsync(string path)
		{
			// clear cache
			Kernel.Components.Get<IActivationCache>().Clear();

            // The platform's file loader decides the format and returns the GameData object that
            // the new Teammate is built on.
            PlayData = await Platform.LoadFileAsync(path);
            Teammates = new Teammate(EntityManager, Event, PlayData);

            Kernel.Rebind<GameData>().ToConstant(PlayData).InSingletonScope();
            Kernel.Rebind<ITeammate>().ToConstant(Teammates).InSingletonScope();
            // Re-injecting gives the FSM the rebound GameData and Teammate instead of the ones
            // from the previous session.
            Kernel.Inject(FSM);

            FSM.ReSetEvent();
            FSM.SendEvent("LOADING");
        }

        #endregion
    }
}
