/*
 * Gameplay state. On enable it resumes NPC schedulers, enables the NPC move and trigger systems
 * through the event router, turns on area event handling and shows the tracked-quest panel. Unless
 * time is frozen, it also enables time and the minimap and compass. It then schedules a pending
 * save at end of frame and starts teammate interaction talk after 0.5. Disable reverses the
 * schedulers, systems, time, HUD and quest panel. UI panels are opened once and afterwards only
 * shown or hidden.
 */
using System.Collections;
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.Utility;
using Ninject;
using UnityEngine;

namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 游戏中状态
	/// </summary>
	public class InGame : MainState
	{
        #region Field

        private UICompass uICompass;

        private UITrackedQuest uiTrackQuest;

        private UIMiniMap uiMinimap;

        /// <summary>
        /// True while NPC schedulers are paused; flipped only inside the frame callbacks, so
        /// repeated enables or disables resume or pause them just once.
        /// </summary>
        private bool isPasue;

		[Inject]
		public IDataProvider Data { private get; set; }

        [Inject]
        public IEntityManager EntityManager { private get; set; }

        [Inject]
        public ITimeSystem Time { private get; set; }

        [Inject]
        public UpdaterManager Updater { private get; set; }

        [Inject]
        public GameData PlayData { private get; set; }

        [Inject]
        public EventRouter Event { private get; set; }

        [Inject]
        public UIManager UI { private get; set; }

        [Inject]
        public ITeammate Teammates { private get; set; }

		[Inject]
		public SystemSetting Setting { private get; set; }

		#endregion


		protected override void OnEnable()
        {
            ResumeSchedulers();

            ArtemisSystemArgs args = new ArtemisSystemArgs(typeof(NpcMoveSystem), true);
            Event.Send(args);
            args = new ArtemisSystemArgs(typeof(TriggerEvenSystem), true);
            Event.Send(args);

            fsm.AreaEventHandler.IsEnable = true;

            // When time is frozen, neither enable nor disable touches the time system or the
            // minimap and compass.
            if (!PlayData.TimeFreezed)
            { 
                Time.Enabled = true;
                ShowUI();
            }
            
            if (uiTrackQuest == null)
            {
                uiTrackQuest = UI.Open<UITrackedQuest>();
            }

            else
            {
                uiTrackQuest.Show();
            }

            // The compact layout is chosen only when the minimap is enabled in settings and
            // currently showing; a never-opened minimap counts as not showing.
            uiTrackQuest.SetLayout(Setting.UseMinimap && uiMinimap?.MapShowing == true);

            StartCoroutine(SaveGame());

            new Timer(0.5f, () =>
            {
                Teammates.StartInteractTalk(); 
            }).Start();
        }

        protected override void OnDisable()
        {
            PauseSchedulers();
            
            ArtemisSystemArgs args = new ArtemisSystemArgs(typeof(NpcMoveSystem), false);
            Event.Send(args);
            args = new ArtemisSystemArgs(typeof(TriggerEvenSystem), false);
            Event.Send(args);

            if (!PlayData.TimeFreezed)
            {
                Time.Enabled = false;
                HideUI();
            }

            uiTrackQuest?.Hide();
        }

        /// <summary>
        /// Waits for the end of the frame, then saves at most once per pending request. The flag is
        /// cleared first, so re-entering this state does not repeat the save.
        /// </summary>
        private IEnumerator SaveGame()
        {
            yield return new WaitForEndOfFrame();
            if (PlayData.IsPendingSaveGame)
            {
                PlayData.IsPendingSaveGame = false;
                Game.AutoSave(SaveType.Auto, true, true);
            }
        }

        /// <summary>
        /// Deferred to a one-shot frame callback; it resumes only if the schedulers are currently
        /// paused.
        /// </summary>
        private void ResumeSchedulers()
        {
            Updater.Frame.RunOnce(() =>
            {
                if (isPasue)
                {
                    foreach (var item in EntityManager.GetComponents<NpcObjectComponent>())
                    {
                        item.ResumeScheduler();
                    }
                    isPasue = !isPasue;
                }
            });
        }

        private void PauseSchedulers()
        {
            Updater.Frame.RunOnce(() =>
            {
                if (!isPasue)
                {
                    foreach (var item in EntityManager.GetComponents<NpcObjectComponent>())
                    {
                        item.PauseScheduler();
                    }
                    isPasue = !isPasue;
                }
            });
        }

        /// <summary>
        /// Panels whose setting is off are neither opened nor shown, while HideUI hides whichever
        /// panels already exist.
        /// </summary>
        private void ShowUI()
        {
            if (Setting.UseMinimap)
            {
                if (uiMinimap == null)
                {
                    uiMinimap = UI.Open<UIMiniMap>();
                }
                else
                {
                    uiMinimap.Show();
                }
            }
            if (Setting.UseCompass)
            {
                if (uICompass == null)
                {
                    uICompass = UI.Open<UICompass>();
                }
                else
                {
                    uICompass.Show();
                }
            }
        }

        private void HideUI()
        {
            uiMinimap?.Hide();
            uICompass?.Hide();
        }
    }
}
