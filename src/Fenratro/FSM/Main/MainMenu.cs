/*
 * Opens the main-menu UI when the state is entered and turns its button clicks into state-machine
 * events: NewGame, LoadGame, or ending the process. On disable, the click handler is detached
 * before the menu is closed, so a closed menu cannot drive state changes.
 */
using Fenratro.UI;
using System.Diagnostics;
using static Fenratro.UI.UIMainMenu;

namespace Fenratro.FSM.Main
{
    public class MainMenu : MainState
    {

        private UIMainMenu mainMenu;

        protected override void OnEnable()
        {
            mainMenu = Game.UI.Open<UIMainMenu>();
            if (mainMenu != null)
            {
                mainMenu.Show();
                mainMenu.OnButtonClick += OnButtonClick;
            }
        }

        protected override void OnDisable()
        {
            Logger.Log("Movie OnDisable");
            if (mainMenu != null)
            {
                mainMenu.OnButtonClick -= OnButtonClick;
                mainMenu.Close();
            }
        }

        public void OnButtonClick(ButtonType type)
        {
            Logger.Log("you click : " + type.ToString());
            switch (type)
            {
                case ButtonType.NewGame:
                    SendEvent(GameBlackboard.NewGame);
                    break;
                case ButtonType.LoadGame:
                    SendEvent(GameBlackboard.LoadGame);
                    break;
                case ButtonType.ExitGame:
                    // Kill ends the process at once, skipping any normal application shutdown.
                    Process.GetCurrentProcess().Kill();
                    break;
                case ButtonType.NoClick:
                    break;
                default:
                    break;
            }
        }

        void OnDestroy()
        {
            Logger.Log("Movie OnDestroy");
        }
    }
}
