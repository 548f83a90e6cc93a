/*
 * Drives the NPC talk panel. During Awake it builds a CtrlTalk controller and gives it callbacks
 * for narration lines, speaker lines, option lists and the end of a talk. It also maps the Dialog
 * and Option input states to the next button and to the option button group. Show pushes the panel
 * onto the input stack, and SetTalk stores an end callback and asks the controller for the talk.
 * The controller then calls AsideView, DefaultView, OpenButtonList and EnterOption, while NextTalk
 * advances on confirm. Close detaches the controller, runs the end callback once, pops input and
 * sends FINISHED to the game state machine.
 */
using System.Collections;
using BehaviourMachine;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;
using Ninject;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    public class UITalk : UIForm, IView<NpcTalkItem>
    {
        /// <summary>
        /// The Dialog and Option values double as the input state ids passed to SetInput and
        /// EnterState.
        /// </summary>
        private enum TalkState
        {
            None,
            Dialog,
            Option,
        }

        [SerializeField]
        private GameObject dialogGrpup;
        [SerializeField]
        private Image headImage;
        [SerializeField]
        private Text dialogTxt;
        [SerializeField]
        private Text dialogNameTxt;
        [SerializeField]
        private GameObject asideGrpup;
        [SerializeField]
        private Text asideTxt;
        [SerializeField]
        private Sprite buttonCircle;
        [SerializeField]
        private Sprite buttonArrow;
        [SerializeField]
        private WgButton buttonNext;
        [SerializeField]
        private Image SelectObject;
        [SerializeField]
        private GameObject buttonParent;
        [SerializeField]
        private WgNext wgNext;
        /// <summary>
        /// Supplied by SetTalk; Close invokes it once and then clears it.
        /// </summary>
        private System.Action Endtalk;
        /// <summary>
        /// The option group's scene position, saved in Ini so EnterOption can bring the group back
        /// after it has been moved aside.
        /// </summary>
        private Vector3 defButtonPos;
        [SerializeField]
        [DisplayName("每一個字的速度(秒)")]
        private float talkSpeed;
        [SerializeField]
        [DisplayName("斷句的休息時間(秒)")]
        private float sentenceDelay;
        [SerializeField]
        private List<WgTalkButton> buttonList = new List<WgTalkButton>();
        /// <summary>
        /// While false, the next confirm press only marks the line finished instead of advancing
        /// the talk.
        /// </summary>
        private bool talkFinished;
        private int charIndex;

        public Controller<NpcTalkItem> Controller { get; set; }

        [Inject]
        public InputManager Input { private get; set; }

        /// <summary>
        /// Left empty: the panel is updated through the callbacks wired in Ini.
        /// </summary>
        public void UpdateView(NpcTalkItem model)
        {
        }

        protected override void Awake()
        {
            base.Awake();
            Ini();
            // The Dialog state navigates through the selectable that holds the next button, and
            // the Option state through the selectable on the option group.
            SetInput((int)TalkState.Dialog, buttonNext.transform.GetComponentInParent<UIInputSelectable>());
            SetInput((int)TalkState.Option, buttonParent.GetComponent<UIInputSelectable>());
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void OnKeyHeld(InputEventArgs e)
        {
        }

        public override void Show()
        {
            base.Show();
            // Tells the game state machine that a UI has opened; Close sends FINISHED to match.
            Game.FSM.SendEvent("UIOPEN");
            // The form receives input until Close pops it.
            Input.Push(this);
        }

        private void Ini()
        {
            // The controller starts with a fixed item; the actual talk arrives later through
            // SetTalk and GetTalk.
            var data = new NpcTalkItem() { Id = "UITalk" };
            var talkCtrl = new CtrlTalk(data, Game.Setting.TalkVoiceOpen);
            talkCtrl.AsideView = AsideView;
            talkCtrl.EndView = Close;
            talkCtrl.EndSelect = NoSelect;
            talkCtrl.RefreshButton = OpenButtonList;
            talkCtrl.EnterOption = EnterOption;
            talkCtrl.DefaultView = DefaultView;
            talkCtrl.AddView(this);

            buttonNext.Confrim.DownEvent.AddListener(NextTalk);
            defButtonPos = buttonParent.transform.localPosition;
            // The option group is parked at local x 4000 instead of being deactivated. NoSelect
            // and OpenButtonList park it the same way, and EnterOption restores defButtonPos.
            buttonParent.transform.localPosition = new Vector3(4000f, 0f, 0f);
            // Replaces the serialized list with the option buttons found under the group, in
            // hierarchy order. OpenButtonList passes this order to UpdateCell as the index.
            buttonList = buttonParent.GetComponentsInChildren<WgTalkButton>().ToList();
        }

        private void AsideView(string message)
        {
            // Narration replaces the speaker box: the dialog group is hidden and the aside group
            // is shown, each toggled only if it is in the other state.
            if (dialogGrpup.activeSelf)
            {
                dialogGrpup.SetActive(!dialogGrpup.activeSelf);
            }

            if (!asideGrpup.activeSelf)
            {
                asideGrpup.SetActive(!asideGrpup.activeSelf);
            }

            asideTxt.text = message;
        }

        private void DefaultView(string name, string message, Sprite sprit)
        {
            if (!dialogGrpup.activeSelf)
            {
                dialogGrpup.SetActive(!dialogGrpup.activeSelf);
            }

            if (asideGrpup.activeSelf)
            {
                asideGrpup.SetActive(!asideGrpup.activeSelf);
            }

            talkFinished = false;
            wgNext.Hide();
            // An Image with no sprite draws a plain white box, so the portrait is made transparent
            // instead.
            headImage.color = sprit != null ? Color.white : Color.clear;
            headImage.sprite = sprit;
            dialogNameTxt.text = name;
            dialogTxt.text = string.Empty;            
            dialogTxt.text = message;            
            talkFinished = true;  
            // The line is shown whole and talkFinished ends true, so the next confirm press goes
            // straight to the controller's Next.
            wgNext.Show();
        }

        private IEnumerator ShowTalkMsg(string msg)
        {
            charIndex = 0;
            float speed = talkSpeed;
            bool specialChar = false;
            bool specialCharPre = false;
            foreach (var c in msg)
            {
                dialogTxt.text += c.ToString();
                charIndex++;
                //比對特殊位元
                if (c == '<' && !specialChar)
                {
                    specialChar = true;
                }
                if (c == '/' && specialChar)
                {
                    specialCharPre = true;
                }
                if (c == '>' && specialCharPre)
                {
                    specialChar = false; specialCharPre = false;
                }
                if (!specialChar)
                {
                    switch (c.ToString())
                    {
                        case "，":                            
                        case "。":
                            speed = sentenceDelay;
                            break;
                        default: speed = talkSpeed; break;
                    }
                    yield return new WaitForSeconds(speed);
                    if (talkFinished)
                    {
                        dialogTxt.text = msg;
                        wgNext.Show();
                        break;
                    }
                    if (charIndex >= msg.Length)
                    {
                        talkFinished = true;
                        wgNext.Show();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A press while a line is unfinished only sets talkFinished; a press after that asks the
        /// controller for the next step. If Controller is not a CtrlTalk, nothing happens.
        /// </summary>
        public void NextTalk()
        {
            if (!talkFinished)
            {
                talkFinished = true;
                return;
            }
            (Controller as CtrlTalk)?.Next();
        }

        public void SetTalk(NpcTalkItem node, System.Action callBack = null)
        {
            // Without a CtrlTalk controller, for example after Close has cleared it, the panel
            // closes at once and this callback is never stored or run.
            var data = Controller as CtrlTalk;
            if (data == null)
            {
                Close();
                return;
            }

            this.Endtalk = callBack;
            data.GetTalk(node);
        }

        public override void Close()
        {
            // Dropping the controller means a later SetTalk on this instance closes immediately.
            Controller?.RemoveView(this);
            Controller = null;
            // Endtalk is cleared right after it runs, so a repeated Close does not invoke it
            // again.
            Endtalk?.Invoke();
            Endtalk = null;
            Input.Pop(this);
            Game.FSM.SendEvent(GlobalBlackboard.FINISHED);
            base.Close();
        }

        private void NoSelect()
        {
            // Hides the options and returns input to the Dialog state.
            buttonParent.transform.localPosition = new Vector3(4000f, 0f, 0f);
            EnterState((int)TalkState.Dialog);
        }

        private void OpenButtonList(int total)
        {
            var talkCtrl = Controller as CtrlTalk;
            // The options stay parked while their cells are filled; EnterOption shows them later.
            buttonParent.transform.localPosition = new Vector3(4000f, 0f, 0f);
            for (var i = 0; i < buttonList.Count; i++)
            {
                // Removing the old listeners first keeps handlers from earlier option lists from
                // firing on this one.
                buttonList[i].Confrim.DownEvent.RemoveAllListeners();
                talkCtrl.UpdateCell(buttonList[i], i);
            }
        }

        private void EnterOption()
        {
            buttonParent.transform.localPosition = defButtonPos;
            EnterState((int)TalkState.Option);
            // Mouse users pick with the pointer, so no button is preselected.
            if (Input.CurrentInput.InputType == InputType.Mouse)
            {
                return;
            }
            // For other input, the first active option becomes the selection, both in the form's
            // own tracker and in the EventSystem, so navigation starts from it.
            var idx = buttonList.FindIndex(b => b.IsActive());
            current.SetCurrent(buttonList[idx].gameObject);
            EventSystem.current.SetSelectedGameObject(buttonList[idx].gameObject);
        }
    }
}
