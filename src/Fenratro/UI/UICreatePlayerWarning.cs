/*
 * Displays a one-panel warning with a confirm button that just closes it and a details button that
 * closes it and opens the help entry for game difficulty. Start pushes the form onto the input
 * stack and immediately enters its only state, and OnDestroy removes both listeners and pops it.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Ninject;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
    public class UICreatePlayerWarning : UIForm
    {
        [SerializeField]
        private UIBlock wgPanel;
        [SerializeField]
        private Text warningText;
        [SerializeField]
        private WgButton confirm;
        [SerializeField]
        private WgButton details;

        private enum State
        {
            None,
            Form,
        }

        /// <summary>
        /// Each string is followed by a newline, so {"a","b"} becomes "a\nb\n"; with no text
        /// component nothing is written.
        /// </summary>
        public void SetText(string[] str)
        {
            if(warningText != null)
            {
                warningText.text = string.Empty;
                foreach(var a in str)
                {
                    warningText.text += a + "\n";
                }
            }
        }

        protected override void Start()
        {
            base.Start();
            Game.Input.Push(this);
            confirm.Confrim.DownEvent.AddListener(Close);
            details.Confrim.DownEvent.AddListener(OnDetailsClick);
            wgPanel.EnterBlock += () => EnterState((int)State.Form);
            SetInput((int)State.Form, wgPanel.InputSelectable);
            // Form is the only state, so it is entered at once and the panel has focus as soon as
            // the form opens.
            EnterState((int)State.Form);
        }

        protected override void OnDestroy()
        {
            confirm.Confrim.DownEvent.RemoveListener(Close);
            details.Confrim.DownEvent.RemoveListener(OnDetailsClick);
            Game.Input.Pop(this);
            base.OnDestroy();
        }

        private void OnDetailsClick()
        {
            // The warning closes before the help opens, so the help is not stacked under it.
            Close();
            Game.UI.ShowHelp(HelpCatalogType.Game_Difficulty);
        }
    }
}
