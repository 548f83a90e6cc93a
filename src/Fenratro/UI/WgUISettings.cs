/*
 * Minimap and compass toggles kept mutually exclusive: turning one on turns the other off, and
 * turning one off turns the other on. Each change writes both flags to Game.Setting and saves the
 * file. Awake loads the toggles from the settings, and Start fills the labels from a
 * StringTableController.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgUISettings : UIWidget
    {
        private enum UIType
        {
            Minimap,
            Compass
        }

        [SerializeField] private Text blockTitle = null;
        [SerializeField] private Toggle toggleMinimap = null, toggleCompass = null;
        [SerializeField] private Text textMinimap = null, textCompass = null;
        private StringTableController StringTable;

        protected override void Awake()
        {
            StringTable = new StringTableController();

            // The state is set before AddListener, so loading the saved values does not call
            // TurnOnUI or save.
            toggleMinimap.isOn = Game.Setting.UseMinimap;
            toggleMinimap.onValueChanged.AddListener((bool on) =>
            {
                this.TurnOnUI(WgUISettings.UIType.Minimap, on);
            });

            toggleCompass.isOn = Game.Setting.UseCompass;
            toggleCompass.onValueChanged.AddListener((bool on) =>
            {
                this.TurnOnUI(WgUISettings.UIType.Compass, on);
            });
        }

        protected override void Start()
        {
            base.Start();
            blockTitle.text = StringTable["UISettingUI"];
            // The two strings are joined without a separator.
            textMinimap.text = StringTable["Enable"] + StringTable["UIMinimap"];
            textCompass.text = StringTable["Enable"] + StringTable["UICompass"];
        }

        private void TurnOnUI(UIType type, bool isOn)
        {
            switch (type)
            {
                case UIType.Minimap:
                    // Setting the other toggle fires its listener once. For example, turning the
                    // minimap on sets the compass to false, which runs TurnOnUI(Compass, false),
                    // sets the minimap to true, which it already is so no further event fires, and
                    // saves; then the outer call saves again.
                    Game.Setting.UseMinimap = toggleMinimap.isOn = isOn;
                    Game.Setting.UseCompass = toggleCompass.isOn = !isOn;
                    break;
                case UIType.Compass:
                    Game.Setting.UseCompass = toggleCompass.isOn = isOn;
                    Game.Setting.UseMinimap = toggleMinimap.isOn = !isOn;
                    break;
                default:
                    break;
            }

            Game.Setting.SaveToFile();
        }
    }
}
