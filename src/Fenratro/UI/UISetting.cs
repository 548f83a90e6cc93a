/*
 * Settings window with a tab strip, one panel per settings group and a button row. Each area is
 * its own input state, switched through EnterBlock events. Tab clicks arrive as an index that is
 * cast to SettingGroup to swap the visible panel, and LB/RB step that index between 0 and 4.
 * Holding Left or Right on a panel's current slider repeats the change every 0.1 seconds until
 * key-up or a stick tilt under 0.3 clears currentSlider. Default and Save each confirm through a
 * dialog before resetting and saving the group or applying the panel.
 */
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using Ninject;

using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
    class UISetting : UIForm
    {
        /// <summary>
        /// The values are used as UIForm state ids: Tab is 1, Buttons is 6, and Screen to Camera
        /// are 2 to 5, the range that IsPanelState tests.
        /// </summary>
        private enum State
        {
            None,
            Tab,
            Screen,
            Audio,
            Game,
            Camera,
            Buttons
        };

        [SerializeField]
        private Text title;
        [SerializeField]
        private WgSettingTab wgTab;
        [SerializeField]
        private WgScreen wgScreen;
        [SerializeField]
        private WgAudio wgAudio;
        [SerializeField]
        private WgGame wgGame;
        [SerializeField]
        private WgCameraController wgCamera;
        [SerializeField]
        private WgHotkeyButtons wgButtons;

        /// <summary>
        /// Looked up by currentGroup. Vision3D maps to null, so selecting it hides the current
        /// panel and shows none, and the null checks below cover that case.
        /// </summary>
        private Dictionary<SettingGroup, WgSettingPanel> panels;

        [Inject]
        public InputManager InputManager { private get; set; }
        [Inject]
        public UIManager UIManager { private get; set; }
        [Inject]
        public SystemSetting GameSetting { private get; set; }

        /// <summary>
        /// One string table is shared by the panels directly, and through GetValue by the tab strip
        /// and buttons.
        /// </summary>
        private StringTableController StringTable;

        /// <summary>
        /// Group whose panel is currently shown; it starts at the enum's default value.
        /// </summary>
        SettingGroup currentGroup;

        /// <summary>
        /// Index of the last tab whose panel was shown. It is not updated when the selected group
        /// has no panel.
        /// </summary>
        int tabIndex;

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
            title.text = StringTable["UISettingTitle"];
            panels = new Dictionary<SettingGroup, WgSettingPanel>()
            {
                { SettingGroup.Screen, wgScreen },
                { SettingGroup.Audio, wgAudio },
                { SettingGroup.Operation, wgCamera },
                { SettingGroup.Game, wgGame },
                { SettingGroup.Vision3D, null }
            };
        }

        protected override void Start()
        {
            base.Start();
            wgTab.EnterBlock += () => EnterState((int)State.Tab);
            wgScreen.EnterBlock += () => EnterState((int)State.Screen);
            wgAudio.EnterBlock += () => EnterState((int)State.Audio);
            wgGame.EnterBlock += () => EnterState((int)State.Game);
            wgCamera.EnterBlock += () => EnterState((int)State.Camera);
            wgButtons.EnterBlock += () => EnterState((int)State.Buttons);

            SetInput((int)State.Tab, wgTab.InputSelectable);
            SetInput((int)State.Screen, wgScreen.InputSelectable);
            SetInput((int)State.Audio, wgAudio.InputSelectable);
            SetInput((int)State.Game, wgGame.InputSelectable);
            SetInput((int)State.Camera, wgCamera.InputSelectable);
            SetInput((int)State.Buttons, wgButtons.InputSelectable);

            wgScreen.StringTable = StringTable;
            wgAudio.StringTable = StringTable;
            wgGame.StringTable = StringTable;
            wgCamera.StringTable = StringTable;

            wgTab.StringTable += StringTable.GetValue;
            wgTab.ConfrimDownEvent += OnTabClick;

            wgButtons.StringTable += StringTable.GetValue;
            wgButtons.onDefaultClick += OnDefaultClick;
            wgButtons.onSaveClick += OnSaveClick;
            wgButtons.onCancelClick += Close;

            // Only the screen panel and the button row stay visible at start; the other panels
            // wait for a tab click.
            wgAudio.Hide();
            wgGame.Hide();
            wgCamera.Hide();
            EnterState((int)State.Tab);
        }

        /// <summary>
        /// Removes the delegates that Start added to the tab strip and the buttons.
        /// </summary>
        protected override void OnDestroy()
        {
            wgTab.StringTable -= StringTable.GetValue;
            wgTab.ConfrimDownEvent -= OnTabClick;

            wgButtons.StringTable -= StringTable.GetValue;
            wgButtons.onDefaultClick -= OnDefaultClick;
            wgButtons.onSaveClick -= OnSaveClick;
            wgButtons.onCancelClick -= Close;
            base.OnDestroy();
        }

        public override void Show()
        {
            InputManager.Push(this);
            base.Show();
        }

        public override void Close()
        {
            InputManager.Pop(this);
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }

            if (e.Key == Key.LB)
            {
                // LB at index 0 and RB at index 4 do nothing. Otherwise the neighbouring index is
                // confirmed on the tab strip, so tabIndex 2 with RB confirms 3.
                if (tabIndex == 0)
                    return;

                wgTab.ConfrimDown(tabIndex - 1);
                return;
            }
            if (e.Key == Key.RB)
            {
                if (tabIndex == 4)
                    return;
                wgTab.ConfrimDown(tabIndex + 1);
                return;
            }

            if (IsPanelState())
            {
                if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    // With no visible panel or no current slider, Left and Right fall through to
                    // the base navigation.
                    WgSettingPanel panel = CurrentPanel;
                    WgInputSlider slider = panel != null ? panel.CurrentSlider : null;
                    if (slider != null)
                    {
                        // The key is stored so that each repeat moves the slider in the same
                        // direction.
                        sliderKey = e.Key;
                        currentSlider = slider;
                        StartCoroutine(Slidering());
                        return;
                    }
                    else
                    {
                        base.OnKeyDown(e);
                        return;
                    }
                }

                base.OnKeyDown(e);
                return;
            }
            base.OnKeyDown(e);
        }

        public override void OnKeyUp(InputEventArgs e)
        {
            if (IsPanelState())
            {
                if (e.Key == Key.Left || e.Key == Key.Right)
                {
                    // Releasing Left or Right clears currentSlider, which ends the Slidering loop
                    // at its next check.
                    currentSlider = null;
                }
            }
            base.OnKeyUp(e);
        }

        public override void OnMove(Vector2 diretion)
        {
            if (IsPanelState() && currentSlider != null)
            {
                // A stick tilt under 0.3 on x counts as released and stops the repeat the same
                // way.
                if (Mathf.Abs(diretion.x) < 0.3f)
                {
                    currentSlider = null;
                }
            }
            base.OnMove(diretion);
        }

        WgInputSlider currentSlider;
        Key sliderKey;

        /// <summary>
        /// Changes the value once, waits 0.1 seconds and restarts itself while currentSlider is
        /// still set, so a steady hold gives about ten changes per second.
        /// </summary>
        IEnumerator Slidering()
        {
            currentSlider.ChangeValue(sliderKey);
            yield return new WaitForSeconds(0.1f);
            if (currentSlider != null)
            {
                StartCoroutine(Slidering());
            }
        }

        private void OnTabClick(int idx)
        {
            // The current panel is hidden before currentGroup changes, so switching tabs leaves
            // only the new group's panel shown.
            WgSettingPanel wgCurrent = panels[currentGroup];
            if (wgCurrent != null)
            {
                wgCurrent.Hide();
            }

            currentGroup = (SettingGroup)idx;
            WgSettingPanel wgNext = panels[currentGroup];
            if (wgNext != null)
            {
                wgNext.Show();
                // The new panel's navigation is reset after it is shown, and only then does
                // tabIndex record the index.
                wgNext.InputSelectable.ResetInputNavations();
                tabIndex = idx;
            }
        }

        private void OnDefaultClick()
        {
            // The group-name key is built from the group's numeric value, so group 1 reads
            // "SettingGroup1"; the name is then inserted into the confirmation text.
            string group = StringTable["SettingGroup" + (int)currentGroup];
            string text = StringTable["UISettingMsg2"];
            text = string.Format(text, group);
            System.Action<bool> action = (confirm) =>
            {
                if (confirm)
                {
                    // On confirmation the group's defaults are restored and written to file, and
                    // the visible panel refreshes to show them.
                    GameSetting.Default(currentGroup);
                    GameSetting.SaveToFile();
                    WgSettingPanel wgCurrent = panels[currentGroup];
                    if (wgCurrent != null)
                    {
                        wgCurrent.Refresh();
                    }
                }
            };
            UIManager.ShowDialog(string.Empty, text, action);
        }

        private void OnSaveClick()
        {
            string group = StringTable["SettingGroup" + (int)currentGroup];
            string text = StringTable["UISettingMsg1"];
            text = string.Format(text, group);
            System.Action<bool> action = (confirm) =>
            {
                if (confirm)
                {
                    WgSettingPanel wgCurrent = panels[currentGroup];
                    if (wgCurrent != null)
                    {
                        // Apply runs only after confirmation and only when the group has a panel.
                        wgCurrent.Apply();
                    }
                }
            };
            UIManager.ShowDialog(string.Empty, text, action);
        }

        /// <summary>
        /// Returns the first panel in the map whose object is active. It returns null when no panel
        /// is active or the map has no data.
        /// </summary>
        private WgSettingPanel CurrentPanel
        {
            get
            {
                if (!panels.HasData())
                {
                    return null;
                }
                foreach (var p in panels)
                {
                    if (p.Value != null && p.Value.gameObject.activeSelf)
                    {
                        return p.Value;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// True for the Screen, Audio, Game and Camera states (2 to 5). Tab and Buttons are
        /// excluded, so slider repeat does not apply there.
        /// </summary>
        private bool IsPanelState()
        {
            return NowState >= (int)State.Screen && NowState <= (int)State.Camera;
        }
    }
}
