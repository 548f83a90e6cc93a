/*
 * Rest screen that lets the player pick a target hour on a sundial widget and confirm it in a
 * dialog, then sits the player character down while the sundial plays out the rest. Start pushes
 * this form onto the input stack, raises UIOPEN on the game state machine and wires the sundial's
 * delegates to handlers here; OnDestroy reverses the push, event and clock subscription. While
 * resting, an empty input controller and a blocking overlay hold input and NPC events are paused,
 * until OnRestCompleted restores them. The sundial's rest-an-hour callback heals party members and
 * lowers light debuffs.
 */
using Artemis;
using BehaviourMachine;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.Utility;
using Ninject;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIRest : UIForm
    {
        [Inject]
        public UIManager UIManager { private get; set; }
        [Inject]
        public InputManager InputManager { private get; set; }
        [Inject]
        public ITimeSystem TimeManager { private get; set; }
        [Inject]
        public IEntityManager EntityManager { private get; set; }
        [Inject]
        public ITeammate TeammateManager { private get; set; }
        [Inject]
        public GameData PlayData { private get; set; }
        [DisplayName("區塊：日晷")]
        [SerializeField]
        private WgSundial wgSundial;
        [SerializeField]
        [DisplayName("區塊：文字顯示")]
        private WgRestTimeDisplay wgTimeDisplay;
        [SerializeField]
        private Image blockBackground;
        [SerializeField]
        private GameObject emptyBlock;

        /// <summary>
        /// Optional gate checked after the player confirms: when set and it returns false, the rest
        /// is refused and an error dialog opens instead.
        /// </summary>
        public Func<bool> callback;

        [SerializeField]
        private SoundEffect RestSound = new SoundEffect("Rest");
        private EmptyController emptyController;
        private StringTableController stringTableController;

        /// <summary>
        /// True once the sit animation has started; Close uses it to play the stand-up first, and
        /// Rest uses it to skip the 2 second sit delay.
        /// </summary>
        private bool isSitting = false;

        protected override void Awake()
        {
            base.Awake();
            stringTableController = new StringTableController();
            emptyController = new EmptyController();
        }

        protected override void Start()
        {
            base.Start();
            InputManager.Push(this);
            Game.FSM.SendEvent("UIOPEN");
            //註冊獲得焦點事件
            wgSundial.EnterBlock += () => EnterState(1);
            //按鈕控制器分組
            SetInput(1, wgSundial.InputSelectable);
            //初始化焦點狀態
            EnterState(1);
            // updateNow moves the game clock, updateRest and resetRest change the planned rest in
            // the time display, and string lookups share this form's table.
            wgSundial.updateNow = UpdateHour;
            wgSundial.updateRest = UpdateRest;
            wgSundial.resetRest = wgTimeDisplay.ResetRestTime;
            wgSundial.onRestConfirm = ShowRestDialog;
            wgSundial.onRestCompleted = OnRestCompleted;
            wgSundial.getStringTable = stringTableController.GetValue;
            wgSundial.onRestAnHour = OnRestAnHour;

            wgTimeDisplay.getStringTable = stringTableController.GetValue;

            // The display follows clock changes while open; the matching removal is in OnDestroy.
            TimeManager.OnHour += wgTimeDisplay.UpdateNow;
            var now = TimeManager.CurrentTime;
            wgTimeDisplay.Initialized(now.Hour);

            isSitting = false;
            wgSundial.DisplayNow(now.Hour);
        }
        protected override void OnDestroy()
        {
            InputManager.Pop(this);
            Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
            TimeManager.OnHour -= wgTimeDisplay.UpdateNow;
            base.OnDestroy();
        }

        public override void Close()
        {
            // When seated, the stand-up clip plays and input is held by the empty controller for 2
            // seconds before the form actually closes.
            if (isSitting)
            {
                // * 純粹起身
                var player = EntityManager.GetPlayerEntity();
                var animation = player.GetBaseComponent<NpcAnimationComponent>();
                if (animation != null)
                {
                    animation.SetTalkAnimation(new List<string>() { "m_sitLoop006_Stop01" });
                    animation.PlayTalkAnimation();
                    isSitting = false;
                    emptyBlock.SetActive(true);
                    InputManager.Push(emptyController);
                }
                new Fenratro.Utility.Timer(2, () =>
                {
                    emptyBlock.SetActive(false);
                    InputManager.Pop(emptyController);
                    base.Close();
                }).Start();
            }
            else
                base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Cancel goes through Close so a seated player stands up before the form goes.
            if (e.Key == Key.Cancel)
            {
                Close();
            }
            else
                base.OnKeyDown(e);
        }

        public void SetBlockBackground(bool enable)
        {
            blockBackground.gameObject.SetActive(enable);
        }

        #region 作用區塊
        private void UpdateHour(int hr)
        {
            TimeManager.AddHours(hr);
        }

        /// <summary>
        /// hr goes to RestTime's setter, which reads it as a target hour and stores the hours from
        /// now until then.
        /// </summary>
        private void UpdateRest(int hr)
        {
            wgTimeDisplay.RestTime = hr;
            wgTimeDisplay.UpdateRest();
        }

        private void ShowRestDialog(WgTimeCell cell, int idx)
        {
            int time = wgTimeDisplay.RestTime;
            // Zero hours planned means nothing to confirm, so no dialog opens.
            if (time <= 0)
            {
                return;
            }
            // targetTime is an absolute hour that may pass 23, and only the displayed hour is
            // wrapped. Example: NowTime 22 and RestTime 5 give 27, shown as hour 3.
            var targetTime = wgTimeDisplay.NowTime + wgTimeDisplay.RestTime;
            string strTargetTime = ChineseTime.GetHour(targetTime >= 24 ? targetTime % 24 : targetTime);
            string title = string.Empty;
            string desc = string.Format(stringTableController.GetValue("UIRestDialog"), time, strTargetTime);
            System.Action<bool> callback = (yes) =>
            {
                if (!yes)
                {
                    return;
                }
                if (this.callback != null && !this.callback.Invoke())
                {
                    new Utility.Timer(0.1f, () =>
                    {
                        UIManager.ShowDialog(string.Empty, stringTableController.GetValue("UIRestDialogError"), (confirm) =>
                        {

                        }, false).buttonConfirm.ConfrimSoundEffect = new SoundEffect(GameConfig.MuteSoundID);
                    }).Start();
                    return;
                }
                cell.SetHour(SundialState.Confirm, cell, idx);
                Rest(targetTime, cell, idx);
                RestSound.PlayOnce();
            };
            UIManager.ShowDialog(title, desc, callback, false)
                .buttonConfirm.ConfrimSoundEffect = new SoundEffect(GameConfig.MuteSoundID);
        }

        private void Rest(int targetTime, WgTimeCell cell, int idx)
        {
            // RestTime's setter turns the absolute hour back into an offset: 27 wraps to 3, 3 − 22
            // = −19, plus 24 gives 5 hours. A target equal to the current hour gives 0, and the
            // method returns.
            wgTimeDisplay.RestTime = targetTime;
            wgTimeDisplay.UpdateRest();

            if (wgTimeDisplay.RestTime <= 0)
            {
                return;
            }
            // From here input goes to the empty controller and NPC events stop, until
            // OnRestCompleted undoes both.
            emptyBlock.SetActive(true);
            InputManager.Push(emptyController);
            TimeManager.StopNPCEvent = true;

            // A player not yet seated gets 2 seconds for the sit animation before the sundial
            // animation starts, while an already seated one starts at once. Now and rest are read
            // when the timer fires.
            int delay = isSitting ? 0 : 2;
            PlaySitAnimation();
            new Utility.Timer(delay, () =>
            {
                int now = wgTimeDisplay.NowTime;
                int rest = wgTimeDisplay.RestTime;
                wgSundial.PlayRestAnimation(cell, idx, now, rest);
            }).Start();
        }
        #endregion

        #region 效果

        private void RefreshAllNPC()
        {
            var npcs = EntityManager.GetComponents<NpcObjectComponent>(EntityType.NPC);
            foreach (var npc in npcs)
            {
                npc.UpdateBehavior();
            }

        }

        private void PlaySitAnimation()
        {
            // The stand pose plays first, and the sit start plus loop follow 0.1 seconds later;
            // isSitting is set only if the player has an animation component.
            if (!isSitting)
            {
                //* 播放動作
                Entity player = EntityManager.GetPlayerEntity();
                var comp = player.GetBaseComponent<NpcAnimationComponent>();
                if (comp != null)
                {
                    comp.SetTalkAnimation(new List<string>() { "ml_standA00" });
                    comp.PlayTalkAnimation();
                    new Utility.Timer(0.1f, () =>
                    {
                        comp.SetTalkAnimation(new List<string>() { "m_sitLoop006_start01", "m_sitLoop006" });
                        comp.PlayTalkAnimation();
                    }).Start();
                    isSitting = true;
                }
            }
        }

        private void OnRestCompleted()
        {
            // Undoes the blocking set up in Rest: NPC events back on, NPCs refreshed, culling
            // reset, overlay hidden, empty controller popped.
            TimeManager.StopNPCEvent = false;
            RefreshAllNPC();
            new ResetCullingAction().GetValue();
            emptyBlock.SetActive(false);
            InputManager.Pop(emptyController);
        }
        private void OnRestAnHour()
        {
            PlayData.SetAllNormalBufferValue(1);

            // Returns early with no party data; otherwise each character recovers 15% of max HP
            // and MP, rounded, so MaxHP 200 adds 30 HP.
            var allCharacter = TeammateManager.GetAllData<CharacterData>();
            if (allCharacter == null) return;
            foreach (var chara in allCharacter)
            {
                // Only a debuff strictly between 0 and 50 drops by 15: 40 becomes 25, while 0 and
                // 60 are left as they are.
                void RecoverDebuff(CharacterProperty t)
                {
                    int v = chara.Data[t].Value;
                    if (v > 0 && v < 50)
                    {
                        chara.Character.AddProperty(t, -15);
                    }
                }
                var maxHP = chara.Data[CharacterProperty.MaxHP];
                var maxMP = chara.Data[CharacterProperty.MaxMP];
                int costHP = Mathf.RoundToInt(maxHP.Value * 0.15f);
                int costMP = Mathf.RoundToInt(maxMP.Value * 0.15f);
                chara.Character.AddProperty(CharacterProperty.HP, costHP);
                chara.Character.AddProperty(CharacterProperty.MP, costMP);
                RecoverDebuff(CharacterProperty.Injured);
                RecoverDebuff(CharacterProperty.Wounded);
                RecoverDebuff(CharacterProperty.Poisoned);
            }
        }
        #endregion
    }
}
