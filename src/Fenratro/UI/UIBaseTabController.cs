/*
 * Keeps one form open per tab bar. On a tab change, a subclass hook first reads state from the
 * current form, then that form is closed. Next, the form type at the new index of the subclass's
 * type array is opened through Game.UI, and two more hooks run on the new form. Key, move and
 * stick input is forwarded to whichever form is open, and does nothing when none is.
 */
using System;
using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.UI
{
    public class UIBaseTabController
    {
        public UIForm uiForm;
        public int currentTeammateIndex = 0;

        protected virtual Type[] type { get; }

        public void OnTabChanged(int index)
        {
            SaveUIForm(uiForm);

            FormClose();

            // An index past the end of the type array leaves no form open, because the old form
            // has already been closed above.
            if (index >= type.Length)
                return;

            Type t = type[index];
            uiForm = Game.UI.Open(t);
            OpenedUIForm(index, uiForm);
            HideNewHint(uiForm);
        }

        protected virtual void SaveUIForm(UIForm uiForm) { }

        protected virtual void OpenedUIForm(int index, UIForm uiForm) { }

        protected virtual void HideNewHint(UIForm uiForm) { }

        public void FormOnKeyDown(InputEventArgs e)
        {
            uiForm?.OnKeyDown(e);
        }

        public void FormOnKeyHeld(InputEventArgs e)
        {
            uiForm?.OnKeyHeld(e);
        }

        public void FormOnKeyUp(InputEventArgs e)
        {
            uiForm?.OnKeyUp(e);
        }

        public void FormOnMove(Vector2 direction)
        {
            uiForm?.OnMove(direction);
        }

        public void FormOnRightStickMove(Vector2 direction)
        {
            uiForm?.OnRightStickMove(direction);
        }

        public void FormClose()
        {
            if (uiForm != null)
            {
                Type t = uiForm.GetType();
                Game.UI.Close(t);
                // Clearing the reference makes a repeated close and every input forward a no-op
                // until another tab opens.
                uiForm = null;
            }
        }

        public virtual void OpenHelp() { }
    }
}
