using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Fenratro.Animation;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using Fenratro.UI;
using Fenratro.Map;
using Fenratro.Utility;
using Fenratro.VisualScripting;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

namespace Fenratro.Tests
{
	// Audio, ending, world streaming, scene scripts, animation events, movie performances.
	public abstract class SceneTest : GameTest
	{
		protected readonly AudioMixer Mixer = new AudioMixer();
		protected AudioController AudioRig;

		// Unity's part: the "Audio/Audio" prefab with its mixer and sources; the sky whose clock the game reads
		protected SceneTest()
		{
			AudioRig = AudioPrefab(Mixer);
			Game.Kernel.Rebind<IAudioManager>().ToConstant(Game.Audio);
			Game.PlayData.GameWorldTime = new DateTime(2020, 1, 1, 10, 0, 0);
			Game.Time.SetTimeProvider(new TODTimeProvider(new GameObject("Sky").AddComponent<TOD_Sky>()));
		}

		protected AudioSource Source(string name) => GameObject.Find(name).GetComponent<AudioSource>();
	}

	public class AudioTests : SceneTest
	{
		[Theory]
		[InlineData("ar00001", 10, true)]
		[InlineData("ar00001", 23, false)]  // 23:00-05:00 no area music
		[InlineData("ar09999", 10, false)]  // an area without a row
		public void AreaBgmIsChosenFromItsTable(string area, int hour, bool plays)
		{
			Game.Time.SetTime(new DateTime(2020, 1, 1, hour, 0, 0));
			Game.Audio.PlayAreaBGM(area);
			PlayerLoop.Frame();

			var bgm = Source("BGM");
			Assert.Equal(plays, bgm.clip != null);
			if (plays)
				Assert.Contains(bgm.clip.name, new[] { "bgm_village_a", "bgm_village_b" });
		}

		[Fact]
		public void SoundEffectIdPlaysItsClipUntilStopped()
		{
			var bell = new SoundEffect("se_test_bell");
			bell.PlayRepeat();
			new SoundEffect("se_no_such_id").PlayRepeat();

			var playing = AudioRig.GetComponentsInChildren<AudioSource>().Where(s => s.clip != null).ToArray();
			Assert.Single(playing);
			Assert.Equal("se_bell", playing[0].clip.name);
			Assert.True(playing[0].isPlaying && playing[0].loop);

			bell.Stop();
			PlayerLoop.Frame();
			Assert.DoesNotContain(AudioRig.GetComponentsInChildren<AudioSource>(), s => s.clip != null);
		}

		[Fact]
		public void SoundEffectActionAgainOnTheSameObjectPlaysTheNewClip()
		{
			PlayerPrefab();
			CreatePlayer();
			PlayerLoop.Frame(); // flow graphs run on the frame loop, where the action's timer goes on
			new Flow.PlaySoundEffectAction { id = GameConfig.PlayerTag, clipPath = "Resources_Audio/SoundEffect/se_bell.wav" }.GetValue();
			new Flow.PlaySoundEffectAction { id = GameConfig.PlayerTag, clipPath = "Resources_Audio/SoundEffect/se_rain.wav", repeat = true }.GetValue();

			var source = Game.PlayerFSM.Player.transform.Find("AmbiebtObject").GetComponent<AudioSource>();
			Assert.Equal("se_rain", source.clip.name);
			Assert.True(source.isPlaying && source.loop);
		}

		[Theory]
		[InlineData(GameAudioType.Bgm, "BGMVolume", "BGM", 50f, -15f, false)]
		[InlineData(GameAudioType.Voice, "VoiceVolume", "Voice", 0f, float.MinValue, true)]
		public void VolumeAppliesToMixerAndSource(GameAudioType type, string parameter, string source, float volume, float mixerValue, bool muted)
		{
			Game.Audio.SetVolume(type, volume);

			Assert.True(Mixer.GetFloat(parameter, out var value));
			Assert.Equal(mixerValue, value);
			Assert.Equal(muted, Source(source).mute);
		}
	}

	public class StreamingTests : SceneTest
	{
		const string Terrain = "Resources_Art/Art3D/Scene/Terrain/T05_x15_z15.unity";
		const string Bush = "Resources_Art/Art3D/Scene/Detail/64AFS_Bush_x15_z15.unity";

		[Fact]
		public void ScenesLoadAsThePlayerNearsAndUnloadAsHeLeaves()
		{
			// the terrain entities as FenratroSceneManager.LoadMesh makes them
			foreach (var scene in Game.Data.Get<SceneItem>().Values)
				Game.EntityManager.CreateEntity(EntityType.TERRAIN, scene, Game.Map);
			var player = new GameObject("Player").transform;
			Game.Culler.ReferenceTransform = player;
			var bush = Game.EntityManager.GetComponent<CullingComponent>(Bush);

			player.position = new Vector3(1000, 0, 700);
			PlayerLoop.Run(30);
			Assert.True(Game.Map.CheckHasScene(Terrain));
			Assert.False(Game.Map.CheckHasScene(Bush));
			var far = bush.CurrentLevelIndex;

			player.position = new Vector3(1000, 0, 990);
			PlayerLoop.Run(30);
			Assert.True(bush.CurrentLevelIndex < far);
			Assert.Contains(bush, Game.Culler.Query(CullingLevel.Far));
			Assert.True(Game.Map.CheckHasScene(Bush));

			player.position = new Vector3(-2000, 0, -2000);
			PlayerLoop.Run(60);
			Assert.False(bush.Visible);
			Assert.False(Game.Map.CheckHasScene(Terrain));
			Assert.False(Game.Map.CheckHasScene(Bush));
		}
	}

	public class SceneScriptTests : SceneTest
	{
		// Unity's part: a scene object whose nodes are wired in the inspector, enabled after its fields are set
		[Fact]
		public void DayFiresTheChainThatPutsOutTheLamp()
		{
			var lamp = new GameObject("Lamp");
			lamp.SetActive(false);
			var script = new GameObject("Script");
			script.SetActive(false);
			var time = script.AddComponent<GameTime>();
			var delay = script.AddComponent<DelayTime>();
			var on = script.AddComponent<GameObjectActive>();
			var off = script.AddComponent<GameObjectActive>();
			delay.minaTimeOut = delay.maxTimeOut = 0.5f;
			on.targets = off.targets = new[] { lamp };
			on.isActive = true;
			time.onDay = new VoidEvent();
			time.onNight = new VoidEvent();
			delay.onEnded = new VoidEvent();
			time.onNight.AddListener(on.SetActive);
			time.onDay.AddListener(delay.StartDelay);
			delay.onEnded.AddListener(off.SetActive);
			Game.Time.SetTime(new DateTime(2020, 1, 1, 5, 30, 0));
			script.SetActive(true);

			PlayerLoop.Frame();
			Assert.True(lamp.activeSelf);

			Game.Time.AddHours(1);
			PlayerLoop.Run(5);
			Assert.True(lamp.activeSelf);
			PlayerLoop.Run(15);
			Assert.False(lamp.activeSelf);
		}

		[Fact]
		public void SeveralCollidersEnterOnceAndExitWithTheLast()
		{
			var check = new GameObject("Check").AddComponent<MultipleConditionCheck>();
			int enter = 0, exit = 0;
			check.onEnter = new VoidEvent();
			check.onExit = new VoidEvent();
			check.onEnter.AddListener(() => enter++);
			check.onExit.AddListener(() => exit++);
			var a = new GameObject("A");
			var b = new GameObject("B");

			foreach (var go in new[] { a, b })
			{
				check.Collider = go;
				check.EnterObject();
			}
			check.Collider = a;
			check.ExitObject();
			Assert.Equal((1, 0), (enter, exit));
			check.Collider = b;
			check.ExitObject();
			Assert.Equal((1, 1), (enter, exit));
		}
	}

	public class AnimationEventTests : SceneTest
	{
		readonly Transform camera;
		readonly Animator animator;

		// Unity's part: the camera rig, and a model whose animator plays the clip of data/Config/Effect/ml_attack_test.json
		public AnimationEventTests()
		{
			var rig = new GameObject("CameraRig").AddComponent<com.ootii.Cameras.CameraController>();
			camera = new GameObject("Camera").AddComponent<Camera>().transform;
			camera.SetParent(rig.transform);
			Set("CameraController", rig);
			animator = new GameObject("ma00000").AddComponent<Animator>();
			animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "ml_attack_test", length = 1f } } };
			animator.gameObject.AddComponentIfNotExist<AnimatorEventPlayer>(null);
		}

		AudioSource Sound => animator.GetComponent<AudioSource>();

		[Fact]
		public void NodesRunAsTheClipReachesTheirTime()
		{
			animator.Play("ml_attack_test", 0, 0.3f);
			PlayerLoop.Run(3);
			Assert.NotEqual(Vector3.zero, camera.localPosition);
			Assert.Null(Sound);

			animator.Play("ml_attack_test", 0, 0.6f);
			PlayerLoop.Frame();
			Assert.Equal("SoundEffect", Sound.outputAudioMixerGroup.name);
			PlayerLoop.Run(20);
			Assert.Equal(Vector3.zero, camera.localPosition);
		}

		[Fact]
		public void ALoopBackRunsTheNodesItSkipped()
		{
			animator.Play("ml_attack_test", 0, 0.1f);
			PlayerLoop.Frame();
			Assert.Null(Sound);
			animator.Play("ml_attack_test", 0, 0.05f);
			PlayerLoop.Frame();
			Assert.NotNull(Sound);
		}
	}

	public class EndingTests : SceneTest
	{
		// Unity's part: a prefab as the resource provider hands it out (inactive where its own scripts must not wake in the scene)
		static T Prefab<T>(string path, bool active = false) where T : UnityEngine.Component
		{
			var go = new GameObject(System.IO.Path.GetFileNameWithoutExtension(path));
			go.SetActive(active);
			var component = go.AddComponent<T>();
			Assets[(component is Image ? "Image:" : "GameObject:") + path] = component is Image ? component : go;
			return component;
		}

		// Unity's part: the player in the scene, his animator override and the prefab "FSM/PlayerStateMachine", then Loading's CreatePlayer
		static void Player()
		{
			if (Game.Data.Get<AppearanceItem>(GameConfig.PlayerAppearanceId) == null)
				Game.Data.Add(new AppearanceItem { Id = GameConfig.PlayerAppearanceId, ModelName = "ma00000" });
			CameraRig();
			var body = new GameObject("Player") { tag = GameConfig.PlayerTag };
			body.AddComponent<CapsuleCollider>();
			body.AddComponent<Rigidbody>();
			var model = new GameObject("ma00000");
			model.transform.SetParent(body.transform);
			model.AddComponent<Animator>();
			model.AddComponent<RootMotion.FinalIK.GrounderFBBIK>();
			model.AddComponent<RootMotion.FinalIK.FullBodyBipedIK>();
			Assets["AnimatorOverrideController:Characters/Animator/J2PlayerOverride2.overrideController"] = new AnimatorOverrideController();
			Prefab<Thrust>("FSM/PlayerStateMachine").gameObject.AddComponent<PlayerStateMachine>();
			Game.Character.Reset(Game.PlayData.Character);
			var player = Game.EntityManager.CreatePlayerEntity();
			Game.PlayerFSM = Game.PlayData.CreatePlayer(player, Game.Character[GameConfig.PlayerTag]);
			Game.PlayerFSM.gameObject.SetActive(true);
			PlayerLoop.Frame();
			Game.Kernel.Inject(Game.PlayerFSM);
		}

		// Unity's part: the ending card prefab and the main state machine prefab with its Ending state; then the flow node enters it
		static Ending EnterEnding(string endingId)
		{
			Player();
			var card = Prefab<WgEnding>("UI/Widget/Ending/WgEndingVillage.prefab", true);
			card.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { name = "ed_village" };
			card.gameObject.AddComponent<Text>().text = "Loading";
			Prefab<Image>("UI/Fieldboard.prefab").gameObject.AddComponent<RectTransform>();
			var ending = MainFsm<Ending>(MainStateMachine.GAMEOVER).GetComponent<Ending>();
			Game.Kernel.Inject(ending);

			new Fenratro.Flow.GameEndingAction { endingId = endingId }.GetValue();
			PlayerLoop.Run(3);
			return ending;
		}

		[Fact]
		public void EndingPlaysItsItemsBgmAndPrefab()
		{
			EnterEnding("ed_village");

			Assert.Equal("bgm_ending_village", Source("BGM").clip.name);
			var shown = Game.UI.Get<UIEnding>().GetComponentInChildren<WgEnding>();
			Assert.Equal("WgEndingVillage(Clone)", shown.name);
			Assert.Equal("讀取中", shown.GetComponent<Text>().text);
			Assert.True(Mixer.GetFloat("SEVolume", out var se) && se == float.MinValue);
		}

		[Theory]
		[InlineData(1, "bgm_ending_hero")]
		[InlineData(0, null)]
		public void AnotherEndingFollowsOnlyWhenItsConditionHolds(int hero, string next)
		{
			Game.Data.Add(new EndingItem { Id = "ed_hero", PrefabName = "WgEndingVillage", BgmName = "bgm_ending_hero", Condition = new Fenratro.Flow.BaseFlowGraph { Output = new Fenratro.Flow.CheckFlagAction { flagName = "hero", op = Fenratro.Flow.Operator.Equal, value = 1 } } });
			Game.Blackboard.SetEntry("hero", hero);
			var ending = EnterEnding("ed_village");
			PlayerLoop.Run(40);

			ending.OnKeyUp(new Fenratro.Controller.InputEventArgs { Key = Fenratro.Controller.Key.Confrim });
			PlayerLoop.Run(40);
			Assert.Equal(next != null, Game.UI.Get<UIEnding>() != null);
			Assert.Equal(next ?? "bgm_ending_village", Source("BGM").clip.name);
		}

		[Fact]
		public void MovieCardFinishesAfterItsTime()
		{
			var card = Prefab<UIMovie>(string.Format(UIManager.FormPathFormat, nameof(UIMovie)));
			card.text = new GameObject("text").AddComponent<Text>();
			card.text.transform.SetParent(card.transform);
			card.animCurve = new AnimationCurve { keys = new[] { new Keyframe { time = 0f, value = 0f, outTangent = 1f }, new Keyframe { time = 1f, value = 1f, inTangent = 1f } } };
			var go = new GameObject("MainStateMachine");
			go.SetActive(false);
			var fsm = go.AddComponent<MainStateMachine>();
			var movie = go.AddComponent<Movie>();
			var next = go.AddComponent<MainState>();
			next.enabled = false;
			fsm.startState = movie;
			fsm.AddTransition(movie, "FINISHED", next);
			go.SetActive(true);
			Set("FSM", fsm);
			Game.Kernel.Inject(fsm);

			PlayerLoop.Run(30);
			Assert.Same(movie, fsm.enabledState);
			Assert.Equal(0.5f, Game.UI.Get<UIMovie>().text.color.a, 1);
			PlayerLoop.Run(35);
			Assert.Same(next, fsm.enabledState);
			Assert.Null(Game.UI.Get<UIMovie>());
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void ImageClosesOnItsTimerOrOnConfirm(bool isDelay)
		{
			MainFsm();
			bool done = false;
			var action = new Fenratro.Flow.ImageAction { spritePath = "UI/Image/letter.png", isDelay = isDelay, delay = 1f };
			action.Completed += () => done = true;
			action.GetValue();
			PlayerLoop.Frame();
			var image = Game.UI.Get<UIImage>();
			Assert.Equal("letter", image.GetComponentsInChildren<Image>().Single(i => i.gameObject.activeSelf && i.sprite != null).sprite.texture.name);

			image.OnKeyDown(new Fenratro.Controller.InputEventArgs { Key = Fenratro.Controller.Key.Confrim });
			PlayerLoop.Frame();
			Assert.Equal(!isDelay, done);
			Assert.Equal(isDelay, Game.UI.Get<UIImage>() != null);
			PlayerLoop.Run(35);
			Assert.True(done);
			Assert.Null(Game.UI.Get<UIImage>());
		}
	}

	public class PerformanceTests : SceneTest
	{
		[Fact]
		public void MovieGraphRunsInPerformanceUntilItEnds()
		{
			// the movie of the flow node: Config/MovieEvent/mv_test.json, a camera shake and then the camera lock
			System.IO.File.WriteAllText(System.IO.Path.Combine(Folder("Config", "MovieEvent"), "mv_test.json"),
				"{\"Output\":{\"$type\":\"Fenratro.Flow.MultiAction, Fenratro\",\"actionListNode\":[{\"$type\":\"Fenratro.Flow.ShakeCamera, Fenratro\",\"shakeTime\":0.5},{\"$type\":\"Fenratro.Flow.LockCamera, Fenratro\"}]}}");
			var camera = CameraRig();
			// Unity's part: the main machine's transitions on PERFORMANCE and back on PERFORMANCEEND
			var fsm = MainFsm<Performance>(MainStateMachine.PERFORMANCE);
			var start = fsm.enabledState;
			fsm.AddTransition(fsm.GetComponent<Performance>(), MainStateMachine.PERFORMANCEEND, start);

			new Fenratro.Flow.RunMovieAction { PerformanceId = "mv_test" }.GetValue();
			Until(() => fsm.enabledState is Performance);
			PlayerLoop.Run(5);
			Assert.NotEqual(new Vector3(0, 2, -4), camera.transform.position);
			Assert.True(Game.CameraController.enabled);
			Until(() => fsm.enabledState == start);
			Assert.False(Game.CameraController.enabled);
			Assert.Equal(40f, camera.fieldOfView);
		}
	}
}
