/*
 * Title menu with four buttons. During Awake it pushes itself onto the input stack and shows
 * itself. Each button click is forwarded as a ButtonType value through OnButtonClick for the owner
 * to act on. Show also hooks the click handlers and enters the MainMenu state.
 */
using System;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIMainMenu : UIForm
    {
        public Button newGame;
        public Button loadGame;
        public Button noClick;
        public Button exitGame;

        public enum EState
        {
            none = 0,
            MainMenu
        }

        /// <summary>
        /// Null-checked on each click, so clicks made before a listener is assigned are dropped.
        /// </summary>
        public Action<ButtonType> OnButtonClick;

        /// <summary>
        /// Values 0 to 3 follow the order in which the four button fields are declared: newGame,
        /// loadGame, noClick, exitGame.
        /// </summary>
        public enum ButtonType
        {
            NewGame = 0,
            LoadGame = 1,
            NoClick = 2,
            ExitGame = 3
        }

        protected override void Awake()
        {
            base.Awake();

            Game.Input.Push(this);
            Show();
        }

        public override void Show()
        {
            base.Show();
            EventTriggerListener.Get(newGame.gameObject).onClick += OnNewGameClick;
            EventTriggerListener.Get(loadGame.gameObject).onClick += OnLoadGameClick;
            EventTriggerListener.Get(noClick.gameObject).onClick += OnNoClickGameClick;
            EventTriggerListener.Get(exitGame.gameObject).onClick += OnExitClick;
            // The enum is cast to int for EnterState; MainMenu has the value 1.
            EnterState((int)EState.MainMenu);
        }

        public override void Hide()
        {
            base.Hide();
        }


        public void OnNewGameClick(GameObject go, object param)
        {
            OnButtonClick?.Invoke(ButtonType.NewGame);
        }


        public void OnLoadGameClick(GameObject go, object param)
        {
            OnButtonClick?.Invoke(ButtonType.LoadGame);
        }

        public void OnNoClickGameClick(GameObject go, object param)
        {
            OnButtonClick?.Invoke(ButtonType.NoClick);
        }

        public void OnExitClick(GameObject go, object param)
        {
            OnButtonClick?.Invoke(ButtonType.ExitGame);
        }
    }
}
