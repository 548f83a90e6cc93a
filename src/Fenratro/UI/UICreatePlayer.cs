/*
 * Runs the character-creation screen as a chain of pages: background intro, questionnaire, name
 * entry, analysis and the final info sheet. Widget events move control forward. wgBackground's
 * onEnd opens the questionnaire, onQuestionFinished opens naming, onConfirm opens analysis,
 * onAnalyzeCompleted opens the info page, and startClick ends creation after a confirm dialog.
 * Each Open*Page method shows one widget, hides the other three and enters the matching State.
 * CreatePlayerController holds the answers, name and character data between pages, and its events
 * feed cells, messages and the random-button state back into the widgets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ninject;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
    public class UICreatePlayer : UIForm
    {
        [SerializeField]
        private WgCreateBGEffect wgBackground;
        [SerializeField]
        private WgCreatePlayerInfo wgPlayerInfo;
        [SerializeField]
        private WgCreatePlayerName wgInputName;
        [SerializeField]
        private WgCreateAnalyze wgAnalyze;
        [SerializeField]
        private WgCreateInvestigate wgInvestigate;

        /// <summary>
        /// State values double as the integer ids passed to SetInput and EnterState, so None is 0,
        /// Investigation 1, InputName 2, Analyze 3 and PlayerInfo 4.
        /// </summary>
        private enum State
        {
            None,
            Investigation,
            InputName,
            Analyze,
            PlayerInfo
        }

        [Inject]
        public IKernel Kernel { private get; set; }
        [Inject]
        public UIManager UI { private get; set; }

        private CreatePlayerController controller;
        private StringTableController StringTable;

        public Action OnClose;

        /// <summary>
        /// Set true once the intro text has finished typing; while true, the next confirm or left
        /// click ends the intro instead of reaching the widgets.
        /// </summary>
        private bool tabToContinue;

        protected override void Start()
        {
            base.Start();

            StringTable = new StringTableController();
            // The controller's events are hooked before CreateQuestions runs at the end of Start,
            // so the question cells it raises reach wgInvestigate.CreateCell.
            controller = Kernel.Get<CreatePlayerController>();
            controller.CreateQuestCell += wgInvestigate.CreateCell;
            controller.UseSpecailCharacter += UseSpecailCharacter;
            controller.ShowMessage += ShowMessageBox;

            Game.Input.Push(this);
            // Each widget's EnterBlock switches to that widget's state, and SetInput below
            // registers the widget's selectable under the same state id.
            wgInvestigate.EnterBlock += () => EnterState((int)State.Investigation);
            wgInputName.EnterBlock += () => EnterState((int)State.InputName);
            wgAnalyze.EnterBlock += () => EnterState((int)State.Analyze);
            wgPlayerInfo.EnterBlock += () => EnterState((int)State.PlayerInfo);
            SetInput((int)State.Investigation, wgInvestigate.InputSelectable);
            SetInput((int)State.InputName, wgInputName.InputSelectable);
            SetInput((int)State.Analyze, wgAnalyze.InputSelectable);
            SetInput((int)State.PlayerInfo, wgPlayerInfo.InputSelectable);

            RegisterWidgetEvents();
            // All four pages start hidden; the first becomes visible only when the background's
            // onEnd calls OpenInvestigatePage.
            wgInvestigate.gameObject.SetActive(false);
            wgInputName.gameObject.SetActive(false);
            wgAnalyze.gameObject.SetActive(false);
            wgPlayerInfo.gameObject.SetActive(false);
            controller.CreateQuestions();
        }

        protected override void OnDestroy()
        {
            // Pops the input entry pushed in Start; then OnClose is raised for whoever opened the
            // screen, and ReturnToTitle clears it first.
            Game.Input.Pop(this);
            UnregisterWidgetEvents();
            OnClose?.Invoke();
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // While the intro waits for a click, every key except confirm or left mouse is
            // swallowed.
            if(tabToContinue)
            {
                if (e.Key == Key.Confrim || e.Key == Key.MouseLeft)
                {
                    tabToContinue = false;
                    wgBackground.Finish();
                }
            }
            else if(NowState == 2)
            {
                var nav = wgInputName.CurrentNavigation;
                // Confirm and left click are forwarded only when the focused element is not an
                // InputField; on an InputField they are dropped, as are all other keys.
                if (nav.gameObject.GetComponent<InputField>() == null)
                {
                    if(e.Key == Key.Confrim ||
                        e.Key == Key.MouseLeft)
                    {
                        base.OnKeyDown(e);
                    }
                }

                // Key.Main is replaced by a synthetic Down arrow press, so it moves focus to the
                // next element on the name page whatever is focused.
                if(e.Key == Key.Main)
                {
                    var ee = new InputEventArgs()
                    {
                        Key = Key.Down,
                        KeyCode = KeyCode.DownArrow
                    };
                    base.OnKeyDown(ee);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void RegisterWidgetEvents()
        {
            wgBackground.onFinished += () => { tabToContinue = true; };
            wgBackground.onEnd += OpenInvestigatePage;
            wgInvestigate.showDialog += ShowDialog;
            wgInvestigate.onQuestionFinished += FinishQuestion;
            wgInputName.onConfirm += NamePageConfirmClick;
            wgAnalyze.onAnalyzeCompleted += AnalyzeCompleted;
            wgPlayerInfo.renameClick += RenameClick;
            wgPlayerInfo.reinvestigateClick += ReinvestigateClick;
            wgPlayerInfo.randomPropertyClick += RandomProperty;
            wgPlayerInfo.startClick += FinishCreate;
        }

        private void UnregisterWidgetEvents()
        {
            wgBackground.onFinished -= () => { tabToContinue = true; };
            wgBackground.onEnd -= OpenInvestigatePage;
            wgInvestigate.showDialog -= ShowDialog;
            wgInvestigate.onQuestionFinished -= FinishQuestion;
            wgInputName.onConfirm -= NamePageConfirmClick;
            wgAnalyze.onAnalyzeCompleted -= AnalyzeCompleted;
            wgPlayerInfo.renameClick -= RenameClick;
            wgPlayerInfo.reinvestigateClick -= ReinvestigateClick;
            wgPlayerInfo.randomPropertyClick -= RandomProperty;
            wgPlayerInfo.startClick -= FinishCreate;
        }

        /// <summary>
        /// When the controller reports a special character, the random-property button is hidden,
        /// otherwise shown, and the info page's navigation is reset to match.
        /// </summary>
        private void UseSpecailCharacter(bool isUse)
        {
            wgPlayerInfo.SetRandomButtonActice(!isUse);
            wgPlayerInfo.InputSelectable.ResetInputNavations();
        }

        /// <summary>
        /// The answer dictionary goes to the controller first, because the default surname and name
        /// it returns are derived after the result is set.
        /// </summary>
        private void FinishQuestion(Dictionary<string, int> result)
        {
            controller.SetQuestionResult(result);
            var (surName, name) = controller.GetDefaultInputName();
            wgInputName.SetDefaultName(surName, name);
            OpenRenamePage();
        }

        private void NamePageConfirmClick(string surName, string name)
        {
            // The page only advances when the controller accepts the name; on false the name page
            // stays open.
            if (controller.SetPlayerName(surName, name))
            {
                var data = controller.GetCharacter(surName, name);
                // The built character is tagged with GameConfig.PlayerTag before the info page and
                // its 3D model are filled from it.
                data.Id = GameConfig.PlayerTag;
                wgPlayerInfo.SetData(data);
                wgPlayerInfo.SetPlayerModel(data);
                OpenAnalyzePage();
            }
        }

        private void AnalyzeCompleted()
        {
            // Progress is zeroed before leaving, so the next visit to the analysis page starts
            // from 0.
            wgAnalyze.ResetValue();
            OpenInfoPage();
            wgBackground.StopCenterEffect();
        }

        private void RenameClick()
        {
            wgInputName.ClearData();
            OpenRenamePage();
            // The center effect, stopped when analysis completed, is restarted for the rename
            // pass.
            wgBackground.StartCenterEffect();
        }

        private void ReinvestigateClick()
        {
            // Going back to the questionnaire needs a yes; on confirm answers and name are cleared
            // and the center effect restarts, otherwise nothing changes.
            var str = StringTable["UICreateMessage01"];
            Action<bool> onResult = (bool confirm) =>
            {
                if (confirm)
                {
                    wgInvestigate.ResetAnswers();
                    wgInputName.ClearData();
                    OpenInvestigatePage();
                    wgBackground.StartCenterEffect();
                }
            };
            ShowDialog(str, onResult);
        }

        private void RandomProperty(CharacterData data)
        {
            var result = controller.RandomSkillProperty(data);
            wgPlayerInfo.SetData(result);
        }

        private void FinishCreate(Transform model, CharacterData charData)
        {
            var str = StringTable["UICreateMessage02"];
            // The full name, surname followed by name with no separator, fills the format slot of
            // the confirmation message.
            str = string.Format(str, charData.SurName + charData.Name);
            Action<bool> a = (bool confirm) =>
            {
                if (confirm)
                {
                    // Only after confirmation is the player committed, the preview model destroyed
                    // and the form closed.
                    controller.FinishCreatePlayer(charData);
                    wgPlayerInfo.Destroy3DModel();
                    Close();
                }
            };
            ShowDialog(str, a);
        }

        private void OpenInvestigatePage()
        {
            wgInvestigate.Show();
            wgInputName.Hide();
            wgAnalyze.Hide();
            wgPlayerInfo.Hide();
            EnterState((int)State.Investigation);
        }

        private void OpenRenamePage()
        {
            wgInvestigate.Hide();
            wgInputName.Show();
            wgAnalyze.Hide();
            wgPlayerInfo.Hide();
            EnterState((int)State.InputName);
        }

        private void OpenAnalyzePage()
        {
            wgInvestigate.Hide();
            wgInputName.Hide();
            wgAnalyze.Show();
            wgPlayerInfo.Hide();
            EnterState((int)State.Analyze);
        }

        private void OpenInfoPage()
        {
            wgInvestigate.Hide();
            wgInputName.Hide();
            wgAnalyze.Hide();
            wgPlayerInfo.Show();
            EnterState((int)State.PlayerInfo);
            // A difficulty of 3 adds a warning on the info page.
            if (controller.Difficulty == 3)
            {
                wgPlayerInfo.ShowWarning();
            }
        }

        private void ShowDialog(string text, Action<bool> onResult)
        {
            UI.ShowDialog(string.Empty, text, onResult, false);
        }

        private void ShowMessageBox(string msg)
        {
            UI.ShowMessageBox(string.Empty, msg);
        }

        #region Debug

        [Button("直接創角")]
        public void QuickSkip()
        {
            CharacterPropertyArray characterPropertyArray = new CharacterPropertyArray();

            // Debug shortcut: every property from HP through Drunk gets base 1000, Fight through
            // Qinggong gets 100, and Physique and Intelligence are then set to 100.
            for (CharacterProperty i = CharacterProperty.HP; i <= CharacterProperty.Drunk; i += 1)
            {
                characterPropertyArray[i].Base = 1000;
            }
            for (CharacterProperty i = CharacterProperty.Fight; i <= CharacterProperty.Qinggong; i += 1)
            {
                characterPropertyArray[i].Base = 100;
            }

            characterPropertyArray[CharacterProperty.Physique].Base = 100;
            characterPropertyArray[CharacterProperty.Intelligence].Base = 100;

            TalentData talentData = new TalentData();
            talentData.ClickedNodes.Add("0_TalentNode027");

            // Skips all pages and hands a fixed character with one clicked talent node straight to
            // the controller.
            controller.FinishPlayer(new Character
            {
                SurName = "懶",
                Name = "惰蟲",
                NicknameID = "nick077",
                Data = characterPropertyArray,
                TalentData = talentData
            });

            wgPlayerInfo.Destroy3DModel();
            wgBackground.StopCenterEffect();
            Close();
        }

        #endregion

        [Button("返回選單")]
        public void ReturnToTitle()
        {
            wgBackground.StopCenterEffect();
            // OnClose is cleared before closing so leaving for the title screen does not raise the
            // normal close callback from OnDestroy.
            OnClose = null;
            Close();
            Game.UI.Open<UITitle>();
        }
    }
}
