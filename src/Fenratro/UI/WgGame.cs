/*
 * UI settings panel for the map widgets: a minimap/compass choice and two map overlay toggles. The
 * minimap and compass toggles always show opposite states and are backed by the single isMinimap
 * flag. The player-position and quest-icon toggles have no temp fields, so Apply reads their IsOn
 * directly. Refresh reloads all four from GameSetting and Apply writes them back and saves.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgGame : WgSettingPanel
    {
        [SerializeField]
        private Text blockTitle;

        [SerializeField]
        private WgToggle toggleMinimap;
        [SerializeField]
        private Text textMinimap;

        [SerializeField]
        private WgToggle toggleCompass;
        [SerializeField]
        private Text textCompass;

        [SerializeField]
        private WgToggle togglePlayerPosition;
        [SerializeField]
        private Text textPlayerPosition;

        [SerializeField]
        private WgToggle toggleQuestIcon;
        [SerializeField]
        private Text textQuestIcon;

        /// <summary>
        /// The only record of the minimap/compass choice; the compass is always its negation, so
        /// Apply can never store both on or both off.
        /// </summary>
        private bool isMinimap;

        public StringTableController StringTable { get; set; }

        protected override void Start()
        {
            base.Start();

            blockTitle.text = StringTable["UISettingUI"];

            // The compass toggle below also takes its start state from UseMinimap;
            // GameSetting.UseCompass is never read here.
            isMinimap = GameSetting.UseMinimap;
            toggleMinimap.IsOn = isMinimap;
            toggleMinimap.onValueChanged += (on) =>
            {
                TurnOnUI(UIType.Minimap, on);
            };
            textMinimap.text = StringTable["Enable"] + StringTable["UIMinimap"];

            toggleCompass.IsOn = !isMinimap;
            toggleCompass.onValueChanged += (on) =>
            {
                TurnOnUI(UIType.Compass, on);
            };
            textCompass.text = StringTable["Enable"] + StringTable["UICompass"];

            togglePlayerPosition.IsOn = GameSetting.MapPlayerPosition;
            // The handler writes the value back to the same toggle; Apply reads
            // togglePlayerPosition.IsOn, so there is no temp field.
            togglePlayerPosition.onValueChanged += (on) =>
            {
                togglePlayerPosition.IsOn = on;
            };
            textPlayerPosition.text = StringTable["UISettingMapPlayerPosition"];

            toggleQuestIcon.IsOn = GameSetting.MapQuestIcon;
            toggleQuestIcon.onValueChanged += (on) =>
            {
                toggleQuestIcon.IsOn = on;
            };
            textQuestIcon.text = StringTable["UISettingMapQuestIcon"];
        }

        private enum UIType
        {
            Minimap,
            Compass,
        }

        /// <summary>
        /// Keeps the two toggles opposite. For example, switching the compass on sets isMinimap to
        /// false and the minimap toggle off, and switching the minimap off turns the compass toggle
        /// on.
        /// </summary>
        private void TurnOnUI(UIType type, bool isOn)
        {
            switch (type)
            {
                case UIType.Minimap:
                    isMinimap = isOn;
                    toggleMinimap.IsOn = isOn;
                    toggleCompass.IsOn = !isOn;
                    break;
                case UIType.Compass:
                    isMinimap = !isOn;
                    toggleMinimap.IsOn = !isOn;
                    toggleCompass.IsOn = isOn;
                    break;
            }
        }

        public override void Refresh()
        {
            isMinimap = GameSetting.UseMinimap;
            toggleMinimap.IsOn = isMinimap;
            toggleCompass.IsOn = !isMinimap;
            togglePlayerPosition.IsOn = GameSetting.MapPlayerPosition;
            toggleQuestIcon.IsOn = GameSetting.MapQuestIcon;
        }

        /// <summary>
        /// Pending changes live in isMinimap and the toggle states until this copies them to
        /// GameSetting and saves.
        /// </summary>
        public override void Apply()
        {
            GameSetting.UseMinimap = isMinimap;
            // Derived from isMinimap, so UseCompass is always the opposite of UseMinimap.
            GameSetting.UseCompass = !isMinimap;
            GameSetting.MapPlayerPosition = togglePlayerPosition.IsOn;
            GameSetting.MapQuestIcon = toggleQuestIcon.IsOn;
            GameSetting.SaveToFile();
        }
    }
}
