/*
 * Runs the game's ending sequence. On enable it stops background music, disables the time system
 * and pauses the player state machine, then opens the ending UI after a fade. OnFaded mutes sound
 * effects and ambient audio, builds a queue of ending items and calls Next. Next shows one item at
 * a time, reports a GameEnding event for each, and routes input to an empty controller while an
 * item's display time runs. When the queue is empty it closes the UI, optionally plays the ending
 * video, returns to title and restores the saved volumes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.UI;
using MessagePack;
using Ninject;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// 游戏结束状态
    /// </summary>
    public class Ending : MainState, IControllable
    {
		#region Field

		/// <summary>
		/// Compared with GameConfig.DefaultEndingMovieId both in OnEnable and GetEndItems; OnEnable
		/// calls Equals on it, so it must be set before the state is enabled.
		/// </summary>
		public string endingId;

		private UIEnding ui;

		/// <summary>
		/// Recorded in OnFaded before muting and written back in OnEndingVideoComplete.
		/// </summary>
		private float originalSoundEffectVolume;

		private float originalAmbientVolume;

        /// <summary>
        /// Queue consumed from the front by Next, one item per call.
        /// </summary>
        private List<EndingItem> list;

        /// <summary>
        /// Pushed onto the input stack in place of this state while an item plays, so key-ups
        /// cannot advance the queue mid-display.
        /// </summary>
        private EmptyController emptyController;

        /// <summary>
        /// When set, every item waits a fixed 1 and Next chains itself, so the whole queue runs
        /// without any key press.
        /// </summary>
        [SerializeField]
        private bool IsQuit;

        /// <summary>
        /// Guards Next and OnKeyUp from starting a second item while one is still being displayed.
        /// </summary>
        private bool isPlaying;//在开关

		#endregion

		#region Inject Properties

		[Inject]
		public UIManager UI { private get; set; }

        [Inject]
        public IAudioManager Audio { private get; set; }

        [Inject]
        public IDataProvider Data { private get; set; }

        [Inject]
        public InputManager Input { private get; set; }

        [Inject]
        public Features.ITimeSystem Time { private get; set; }

        #endregion

        #region Monobehaviours

        protected override void OnEnable()
        {
            base.OnEnable();

            Audio.StopAllBGM();

            emptyController = new EmptyController();

            Time.Enabled = false;

            Game.PlayerFSM.Pause();

            isPlaying = false;
            
            // The default ending goes through UI.Fade with OnFaded as the callback; any other
            // ending runs a 0.3 fieldboard fade-in action and calls OnFaded directly.
            if (endingId.Equals(GameConfig.DefaultEndingMovieId))
            {
                UI.Fade(OnFaded);
            }
            else
            {
                FieldboardFadeAction action = new FieldboardFadeAction()
                {
                    state = FieldboardFadeAction.FadeState.In,
                    duration = 0.3f
                };

                action.GetValue();

                OnFaded();
            }
            
        }

        /// <summary>
        /// For the default ending the queue holds just that item. Otherwise the chosen ending comes
        /// first, if set and found, followed by every other item whose Condition is null or
        /// evaluates true. Example: endingId "A" with items default, A, B (condition true) and C
        /// (condition false) gives [A, B].
        /// </summary>
        private List<EndingItem> GetEndItems()
        {
            List<EndingItem> list = new List<EndingItem>();

            string defaultEndingMovieId = GameConfig.DefaultEndingMovieId;

            if (endingId == GameConfig.DefaultEndingMovieId)
            {
                EndingItem item = Data.Get<EndingItem>(endingId);
                
                list.Add(item);
            }
            else
            {
                if (!string.IsNullOrEmpty(endingId))
                {
                    EndingItem item = Data.Get<EndingItem>(endingId);
                    if (item != null)
                    {
                        list.Add(item);
                    }
                }

                foreach (var item in Data.Get<EndingItem>())
                {
                    // Skipping the default and the chosen id keeps the default out of a
                    // non-default queue and stops the chosen item appearing twice.
                    if (item.Value.Id.Equals(defaultEndingMovieId)||
                        item.Value.Id.Equals(endingId))
                    {
                        continue;
                    }
                    if (item.Value.Condition == null ||
                        item.Value.Condition.GetValue<bool>())
                    {
                        list.Add(item.Value);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Recomputed in OnFaded; true only when the sole queued item is the default ending, which
        /// shortens each display to 1 and skips the closing video.
        /// </summary>
        private bool dontPlayEndingMovie = true;

        /// <summary>
        /// Async so it can wait out an item's display time; when IsQuit is false, the next item is
        /// reached only through OnKeyUp.
        /// </summary>
        private async void Next()
        {
            if (isPlaying == true)
            {
                return;
            }

            if (list.Count > 0)
            {
                EndingItem item = list[0];
                list.RemoveAt(0);
                Logger.LogError(item.Id);
                Game.PlayData.OnEvent(BattleEventType.GameEnding, new object[] {
                    item.Id,//结局id
                    (int)Game.PlayData.Difficulty//游戏难度
                });

                // Set before StartEnding so key-ups during the wait are ignored.
                isPlaying = true;
                float time = ui.StartEnding(item);
                if (IsQuit || dontPlayEndingMovie)
                {
                    time = 1;
                }
                // This state is popped for the wait and pushed back afterwards, so input returns
                // to it only once the item has finished.
                if (time > 0)
                {
                    Input.Pop(this);
                    Input.Push(emptyController);
                    await time;
                    Input.Pop(emptyController);
                    Input.Push(this);
                    isPlaying = false;
                    if (IsQuit)
                    {
                        Next();
                    }
                }
                else
                {
                    // A non-positive display time moves straight on to the next item without
                    // waiting for input.
                    isPlaying = false;
                    Next();
                }
            }
            else
            {
                // Queue exhausted: stop taking input and close the ending UI before finishing.
                Input.Pop(this);
                if (ui)
                {
                    ui.Close();
                }
                if (dontPlayEndingMovie)
                {
                    OnEndingVideoComplete();
                }
                else
                {
                    UIVideo videoUi = UI.Open<UIVideo>();
                    if (videoUi)
                    {
                        videoUi.Play(GameConfig.EndingVideo,
                            false,
                            OnEndingVideoComplete);
                    }
                    else
                    {
                        // If the video UI cannot be opened, finish immediately rather than stall
                        // on the ending screen.
                        OnEndingVideoComplete();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: volumes are recorded before being zeroed, and the queue and
        /// dontPlayEndingMovie are set before Next reads them.
        /// </summary>
        private void OnFaded()
        {
			ui = UI.Open<UIEnding>();

			Audio.StopAllBGM();

            originalSoundEffectVolume = Game.Setting.SoundEffectVolume;

            originalAmbientVolume = Game.Setting.AmbientVolume;

            Audio.SetVolume(GameAudioType.SoundEffect, 0);
            Audio.SetVolume(GameAudioType.Ambient, 0);

            list = GetEndItems();

            dontPlayEndingMovie = list.Count == 1 && list[0].Id == GameConfig.DefaultEndingMovieId;

            Next();
        }

        /// <summary>
        /// Volumes are restored here, so they stay muted until the sequence has fully ended.
        /// </summary>
        private void OnEndingVideoComplete()
        {
            UI.Close<UIVideo>();
            Game.ReturnTitle();

            Audio.SetVolume(GameAudioType.SoundEffect, originalSoundEffectVolume);
            Audio.SetVolume(GameAudioType.Ambient, originalAmbientVolume);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
        }

        #endregion

        #region IControllable

        /// <summary>
        /// Any key-up advances to the next item behind a fade, unless an item is still playing.
        /// </summary>
        public void OnKeyUp(InputEventArgs e)
        {
            if (isPlaying)
            {
                return;
            }
            UI.Fade(Next);
        }

        public void OnKeyDown(InputEventArgs e)
        {
        }

        public void OnKeyHeld(InputEventArgs e)
        {
        }

        public void OnMove(Vector2 diretion)
        {
        }

        public void OnRightStickMove(Vector2 direction)
        {
        }

        public void OnMouseControl(bool isControl)
        {

        }

        #endregion
    }
}
