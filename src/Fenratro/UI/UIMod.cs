/*
 * Mod selection screen. On Start it lists every mod from the mod manager as a WgMod cell in the
 * scroll view under a loading overlay, syncing remote mods from the platform first when the
 * platform supports them. Selecting a cell shows its description and offers upload for versioned
 * local mods. Clicking a cell applies that mod, closes this screen and refreshes the title
 * screen's mod label. Uploading asks for confirmation, sends the mod to the platform, then
 * destroys all cells and builds the list again.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.GameInput;
using Fenratro.Mod;
using Fenratro.Platform;
using Ninject;
using System;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Utility;

namespace Fenratro.UI
{
    [RequireComponent(typeof(UIInputSelectable))]
    public class UIMod : UIForm
    {
        [Inject]
        public TimeSystem Time { private get; set; }

        [Inject]
        public UIManager UI { private get; set; }

        [Inject]
        public IModManager Mod { private get; set; }

        [Inject]
        public InputManager Input { private get; set; }

        [Inject]
        public IDataProvider Data { private get; set; }

        [Inject]
        public IPlatform Platform { private get; set; }

        [SerializeField]
        private WgMod cellPrefab;

        [SerializeField]
        private UIScrollRect scrollRect;
        private Transform cellsParent;

        [SerializeField]
        protected Text modText;

        [SerializeField]
        private Text descriptionText;

        [SerializeField]
        private WgButton uploadButton;

        [SerializeField]
        private Text uploadText;

        private UIInputSelectable inputSelectable;
        private ModInfo selectedMod;

        protected override void Awake()
        {
            inputSelectable = GetComponent<UIInputSelectable>();
            cellsParent = scrollRect.GetComponent<ScrollRect>().content;

            uploadButton.Confrim.DownEvent.AddListener(UploadMod);
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            // 清除Description
            ShowDescription(string.Empty);
            // UpdateModList is async void and is not awaited, so Start goes on to set the upload
            // label while a remote sync may still be pending.
            ShowMod();
            UpdateModList();
            uploadText.text = Data.GetString("ModUpload");
        }

        private async void UpdateModList()
        {
            var txt = Data.GetString("ModUpdating");

            var ui = UI.ShowLoading(txt);
            if (Platform.IsSupportRemoteMod)
            {
                await Platform.SyncMods();
            }
            Mod.Refresh();
            foreach (var modInfo in Mod.GetModInfos())
            {
                var go = Instantiate(cellPrefab, cellsParent, false);
                go.SetData(modInfo);
                go.onSelected += OnSeletedCell;
                go.onClicked += OnClick;
                Logger.Log(modInfo);
            }

            UI.Close(ui.GetType());
            // Input moves to the selectable cells only after every cell exists and the loading
            // overlay is closed.
            SetInput(State.UIInput, inputSelectable);
            EnterState(State.UIInput);
            inputSelectable.ResetInputNavations();
        }

        public override void Show()
        {
            // Game time is stopped while this screen is up.
            Time.Enabled = false;
            Input.Push(this);
            base.Show();
        }

        public override void Close()
        {
            Input.Pop(this);
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Cancel closes the screen, and the key is still passed to the base handler
            // afterwards.
            if (e.Key == Key.Cancel)
            {
                Close();
            }
            base.OnKeyDown(e);
        }

        protected void OnSeletedCell(ModInfo modInfo, RectTransform rectTransform)
        {
            // Keyboard or gamepad selection scrolls the chosen cell into view; with mouse input
            // the view is left where it is.
            if (!(Input.CurrentInput is MouseControl))
            {
                scrollRect.SlideToViewport(rectTransform);
            }
            ShowDescription(modInfo.Description);
            selectedMod = modInfo;
            // Upload is offered only for a local mod with a non-empty Version, and only when the
            // platform supports remote mods. Remote mods and unversioned local mods hide the
            // button.
            if (modInfo.State == ModState.Local && modInfo.Version != string.Empty && Platform.IsSupportRemoteMod)
            {
                uploadButton.gameObject.SetActive(true);
            }
            else
            {
                uploadButton.gameObject.SetActive(false);
            }
        }

        private void ShowDescription(string description)
        {
            if (descriptionText != null)
            {
                descriptionText.text = description;
            }
        }

        private async void UploadMod()
        {
            if (selectedMod == null)
            {
                return;
            }
            var txt = Data.GetString("ModUploadCheck");
            var result = await UI.ShowDialogAsync(string.Empty, string.Format(txt, selectedMod.Name), false);
            if (result)
            {
                txt = Data.GetString("ModUploading");
                var ui = UI.ShowLoading(string.Format(txt, selectedMod.Name));
                // The create flag is true only for UID 0: a mod with UID 0 is created on the
                // platform, and any other UID is updated.
                var create = selectedMod.UID == 0;
                await Platform.UpdateModAsync(selectedMod, create);
                UI.Close(ui.GetType());

                txt = Data.GetString("ModUploadFinish");
                await UI.ShowDialogAsync(string.Empty, txt, true);

                // Clears the selection and destroys every existing cell before UpdateModList adds
                // fresh ones, so old entries don't stay beside the rebuilt list.
                selectedMod = null;
                for (int i = 0; i < cellsParent.childCount; i++)
                {
                    cellsParent.GetChild(i).gameObject.Destroy();
                }
                UpdateModList();
            }
        }

        private async void OnClick(ModInfo modInfo)
        {
            var txt = Data.GetString("ModApply");
            var ui = UI.ShowLoading(txt);
            // SetMod is told whether the mod is remote. The screen closes only after the mod is
            // applied and the loading overlay is removed.
            await Mod.SetMod(modInfo.Id, modInfo.State == ModState.Remote);
            UI.Close(ui.GetType());
            Close();
            UI.Get<UITitle>().ShowMod();
        }

        public void ShowMod()
        {
            if (modText != null)
            {
                // The fixed label is replaced by the localized CurrentMod string, and the text
                // reads "<label> : <current mod name>".
                var colorName = "目前模組";
                colorName = Data.GetString("CurrentMod");

                modText.text = colorName + " : " + Mod.GetCurrentModInfo().Name;
            }
        }
    }
}
