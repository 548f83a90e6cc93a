/*
 * Shows two looping scroll views and moves input focus between them. Each view's InputSelectable
 * is registered under the integer value of a state, the form pushes itself onto the game's input
 * stack, and it starts in state one. Clicking a cell in either view logs the index and enters the
 * other state, so focus alternates. The selection handlers remember the last index to pick a
 * scroll direction.
 */
using Fenratro.Controller;
using UnityEngine;

namespace Fenratro.UI
{
    public class UIInputTest:UIForm
    {
        public enum eState
        {
            none,
            one,
            two,
            three
        }

        public UILoopScrollRect scrollViewOne;
        public UILoopScrollRect scrollViewTwo;

        protected override void Start()
        {
            base.Start();

            SetInputSelectable((int)eState.one, scrollViewOne.InputSelectable);
            SetInputSelectable((int)eState.two, scrollViewTwo.InputSelectable);
            scrollViewOne.OnClickCell += OnClickItemOne;
            scrollViewTwo.OnClickCell += OnClickItemTwo;
            Game.Input.Push(this);
            EnterState((int)eState.one);
        }

        int preIdx = 0;
        private void OnSelectOne(UIScrollCellBase cell, int idx)
        {
            // The direction flag is false when the index grew and true when it shrank, for example
            // 3 to 5 passes false. An equal index does not touch the scroll bar but is still
            // recorded.
            if (idx > preIdx)
            {
                scrollViewOne.SetScrollBar(idx, 10, 20, false, scrollViewOne.verticalScrollbar);
            }
            else if (idx < preIdx)
            {
                scrollViewOne.SetScrollBar(idx, 10, 20, true, scrollViewOne.verticalScrollbar);
            }
            preIdx = idx;
        }
        public void OnClickItemOne(int idx)
        {
            Logger.Log("你點了 " + idx + "號");
            // Entering state two hands focus to the second view; OnClickItemTwo enters state one
            // to send it back.
            EnterState((int)eState.two);
        }

        int preIdx2 = 0;
        private void OnSelectTwo(UIScrollCellBase cell, int idx)
        {
            if (idx > preIdx2)
            {
                scrollViewTwo.SetScrollBar(idx, 10, 20, false, scrollViewTwo.verticalScrollbar);
            }
            else if (idx < preIdx2)
            {
                scrollViewTwo.SetScrollBar(idx, 10, 20, true, scrollViewTwo.verticalScrollbar);
            }
            preIdx2 = idx;
        }
        public void OnClickItemTwo(int idx)
        {
            Logger.Log("你點了 " + idx + "號");
            EnterState((int)eState.one);
        }
    }
}
