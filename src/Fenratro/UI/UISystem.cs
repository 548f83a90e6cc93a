/*
 * Runs the system menu: Show hides buttons by game state, turns off game time, signals UIOPEN,
 * takes input and plays the logo animation. Button handlers open sub-forms by type, run the
 * stuck-escape action, return to the title or exit. Close pops input and sends FINISHED to the
 * state machine.
 */
using Artemis;
using BehaviourMachine;
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using Fenratro.GameInput;
using Fenratro.UI;
using Fenratro.UI.Battle;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UISystem : UIForm
    {
        [SerializeField] protected Image logo;
        [SerializeField] protected AnimationCurve logoScaleCurve;
        [SerializeField] protected AnimationCurve logoMaskFadeCurve;

        [SerializeField] protected float fadeTime = 0.25f;
        [SerializeField] protected float maskFadeTime = 1f;

        protected UIInputSelectable inputSelectable;

        [SerializeField] protected Text modText;

        [SerializeField] WgButton btn_Save;
        [SerializeField] WgButton btn_Load;
        [SerializeField] WgButton btn_Escape;

        /// <summary>
        /// Escape is hidden on the title state or when the EscapeFlag blackboard entry equals 1.
        /// Frozen time or a running battle hides Escape, Save and Load, each checked for null
        /// first.
        /// </summary>
        public override void Show()
        {
            var title = Game.FSM.enabledState is Fenratro.FSM.Main.Title;
            var battle = Game.FSM.enabledState is Fenratro.FSM.Main.Battle;
            var EscapeFlag = Game.Blackboard.GetEntry<int>(GameConfig.EscapeFlag) == 1;

            if (btn_Escape != null && (title || EscapeFlag))
            {
                btn_Escape.gameObject.SetActive(false);
            }

            if (Game.PlayData.TimeFreezed || battle)
            {
                if (btn_Escape != null)
                {
                    btn_Escape.gameObject.SetActive(false);
                }

                if (btn_Save != null)
                {
                    btn_Save.gameObject.SetActive(false);
                }

                if (btn_Load != null)
                {
                    btn_Load.gameObject.SetActive(false);
                }
            }

            // Game time is turned off while this menu opens.
            Game.Time.Enabled = false;
            Game.FSM.SendEvent(FSM.Main.MainStateMachine.UIOPEN);
            Game.Input.Push(this);
            ShowMod();
            // The selectable comes from this object and is registered as state 1 after base.Show,
            // and then entered.
            inputSelectable = GetComponent<UIInputSelectable>();
            base.Show();
            SetInput(1, inputSelectable);
            EnterState(1);
            StartLogoAnimation();
        }

        /// <summary>
        /// The logo alpha fades from 0 to 1 over fadeTime. A separate tween drives the material's
        /// _Threshold from 0 to 1 over maskFadeTime, and each step also sets the scale from
        /// logoScaleCurve at that value.
        /// </summary>
        protected void StartLogoAnimation()
        {
            var idThreshold = Shader.PropertyToID("_Threshold");

            logo.color = new Color(1, 1, 1, 0);
            logo.DOFade(1, fadeTime);

            logo.material.SetFloat(idThreshold, 0);
            DOTween.To(() => logo.material.GetFloat(idThreshold), n =>
            {
                logo.transform.localScale = Vector3.one * logoScaleCurve.Evaluate(n);
                logo.material.SetFloat(idThreshold, n);
            }, 1f, maskFadeTime);
        }

        public override void Close()
        {
            Game.Input.Pop(this);
            Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
            base.Close();
        }

        /// <summary>
        /// Unlike the store form, Cancel closes the menu and then still calls base.OnKeyDown.
        /// </summary>
        public override void OnKeyDown(InputEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Cancel:
                    Close();
                    break;
            }

            base.OnKeyDown(e);
        }

        public void ExitGame()
        {
            Game.ExitGame();
        }

        /// <summary>
        /// The argument is used only for its type; the matching form is opened through
        /// Game.UI.Open, achievements open in Total mode, and any other type does nothing.
        /// </summary>
        public void OpenUI(UIForm form)
        {
            if (form is UISetting)
            {
                Game.UI.Open<UISetting>();
                return;
            }

            if (form is UISave)
            {
                Game.UI.Open<UISave>();
                return;
            }

            if (form is UILoad)
            {
                Game.UI.Open<UILoad>();
                return;
            }

            if (form is UIHotkey)
            {
                Game.UI.Open<UIHotkey>();
                return;
            }

            if (form is UIMod)
            {
                Game.UI.Open<UIMod>();
                return;
            }

            if (form is UIAchievement)
            {
                var ui = Game.UI.Open<UIAchievement>();
                ui.mode = AchievementMode.Total;
                return;
            }
        }

        /// <summary>
        /// When the string table has no CurrentMod entry, modStr is null and the text begins with
        /// an empty label before the mod name.
        /// </summary>
        public void ShowMod()
        {
            if (modText != null)
            {
                string modStr = "目前模組";
                modStr = Game.Data.Get<StringTableItem>("CurrentMod")?.StringValue;
                modText.text = $"{modStr} : {Game.Mod.GetCurrentModInfo().Name}";
            }
        }

        /// <summary>
        /// Runs EscapeFromStuckAction through GetValue, then closes this menu.
        /// </summary>
        public void EscapeFromStuck() //脫離壞掉的遊戲用
        {
            var escapeFromStuck = new EscapeFromStuckAction();
            escapeFromStuck.GetValue();
            Close();
        }

        /// <summary>
        /// In battle, UIBattle is closed first. QuitGame, this menu's Close and ReturnTitle then
        /// run in that order.
        /// </summary>
        public void ReturnToTitle() //回到標題
        {
            if (Game.FSM.enabledState is Fenratro.FSM.Main.Battle)
            {
                //回主畫面之前先關戰鬥介面
                Game.UI.Get<UIBattle>().Close();
            }

            Game.FSM.QuitGame();
            Close();
            Game.ReturnTitle();
        }
    }
}
