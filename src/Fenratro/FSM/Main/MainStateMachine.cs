/*
 * Top-level game state machine. The string constants are its state and event names. Start creates
 * the AreaEventHandler from injected services, and ReSetEvent can rebuild it. QuitGame pauses the
 * player, if one exists, and sends EMPTY. Child-state enter and exit are logged before being
 * passed to the base machine.
 */
using BehaviourMachine;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.UI;
using JetBrains.Annotations;
using Ninject;
using Ninject.Activation;
using Ninject.Parameters;
using Ninject.Syntax;
using UnityEngine;

namespace Fenratro.FSM.Main
{
	public class MainStateMachine : GameStateMachine, IInitializable
	{
		public const string EMPTY = "EMPTY";
		public const string LOADING = "LOADING";
		public const string BATTLE = "BATTLE";
		public const string BATTLE_END = "BATTLE_END";
		public const string UIOPEN = "UIOPEN";
		public const string PERFORMANCE = "PERFORMANCE";
		public const string PERFORMANCEEND = "PERFORMANCEEND";
		public const string TELEPORTER = "TELEPORTER";
		public const string TELEPORTER_END = "TELEPORTER_END";
		public const string GAMEOVER = "GAMEOVER";
		public const string TITLE = "TITLE";

		internal AreaEventHandler AreaEventHandler { get; private set; }

		[Inject]
		public IAudioManager Audio { private get; set; }

		[Inject]
		public EventRouter EventRouter { private get; set; }

		[Inject]
		public UIManager UI { private get; set; }

		[Inject]
		public GameData PlayData { private get; set; }

		private void Start()
		{
			ReSetEvent();
		}

		internal void ReSetEvent()
        {
			// Replaces the handler with a new instance each call.
			AreaEventHandler = new AreaEventHandler(EventRouter, UI, Audio, PlayData);
		}

		public void QuitGame()
		{
			Game.PlayerFSM?.Pause();
			SendEvent(EMPTY);
		}

		protected override void OnEnableState(InternalStateBehaviour childState)
		{
			Logger.Log($"Main 進入 {childState}");
			base.OnEnableState(childState);
		}

		protected override void OnDisableState(InternalStateBehaviour childState)
		{
			Logger.Log($"Main 離開 {childState}");
			base.OnDisableState(childState);
		}
	}
}
