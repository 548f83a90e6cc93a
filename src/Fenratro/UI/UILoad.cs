/*
 * Builds the load screen from the save files that exist on the platform for the current mod, then
 * confirms the choice and loads it. Start reads the mod path and runs CreateCells, which scans
 * auto, fast and manual slots in that order, with each pass starting the next as a coroutine. The
 * manual pass either shows the no-file text or starts DisplayCells. DisplayCells shows the cells
 * one frame apart and only then wires each click to OnClick, which warns on a mod mismatch,
 * confirms through a dialog and hands off to LoadData.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Ninject;

using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Platform;
using Fenratro.Utility;
using Fenratro.Features;
using Fenratro.Mod;

namespace Fenratro.UI
{
    class UILoad : UISaveLoad
    {
        [SerializeField]
        protected Text NoFile;

        /// <summary>
        /// Total of existing save files found by CreateCells. Because it is static, every UILoad
        /// instance reads and adds to the same value, and the manual pass uses it to decide whether
        /// any file was found.
        /// </summary>
        private static int count = 0;

        /// <summary>
        /// Folder of the current mod, read once in Start before CreateCells runs, so each slot path
        /// is resolved for that mod.
        /// </summary>
        private   string modPath;

        #region Injections
        [Inject]
        public UIManager UI { protected get; set; }

        [Inject]
        public IPlatform Platform { protected get; set; }
        #endregion

        protected override void Start()
        {
            base.Start();
            modPath = Mod.GetCurrentModPath();
            StartCoroutine(CreateCells(SaveType.Auto));
            if (titleText != null)
            {
                var text = "讀取";
                text = Data.GetString("Load");
                titleText.text = text;
            }
        }

        async void OnClick(WgSaveLoadFile wgFile)
        {
            var mod = Mod.GetCurrentModInfo();
            // A save with no mod id is treated as belonging to the fixed id "J2" when it is
            // compared with the running mod.
            var id = wgFile.gameData.ModId.IsNullOrEmpty() ? "J2" : wgFile.gameData.ModId;
            // On a mismatch the notice is only shown; execution still goes on to the load
            // confirmation below.
            if (id != mod.Id)
            {
                var dataMod = wgFile.gameData.ModName;
                var text = Data.GetString("LoadWhenModDifferent");
                text = String.Format(text, dataMod + " (" + id + ")", mod.Name + " (" + mod.Id + ")");
                UI.ShowDialog(string.Empty, text);
            }
            var data = Data.Get<StringTableItem>("LoadFile")?.StringValue ?? string.Empty;
            var type = string.Empty;
            // Picks the label that goes into the LoadFile text. A manual save gets its slot number
            // filled in, so slot 3 fills "{0}" with 3, and an unlisted type leaves the label
            // empty.
            switch (wgFile.type)
            {
                case SaveType.Auto:
                    type = Data.Get<StringTableItem>("SaveTypeAuto")?.StringValue ?? "自動存檔";
                    break;
                case SaveType.Fast:
                    type = Data.Get<StringTableItem>("SaveTypeFast")?.StringValue ?? "快速存檔";
                    break;
                case SaveType.Manual:
                    type = Data.Get<StringTableItem>("SaveTypeManual")?.StringValue ?? "存檔{0}";
                    type = string.Format(type, wgFile.number);
                    break;
                default:
                    break;
            }
            data = String.Format(data, type);
            var result = await Game.UI.ShowDialogAsync(string.Empty, data);
            // Only after confirmation are the load, system and title forms closed, and that
            // happens before loading starts.
            if (result)
            {
                UI.Close<UILoad>();
                UI.Close<UISystem>();
                UI.Close<UITitle>();
                LoadData(wgFile);
            }
        }

        async void LoadData(WgSaveLoadFile wgFile)
        {
            // A loading mask with a random loading image is shown only if no mask is open already.
            if (UI.Get<UIMask>() == null)
            {
                UI.ShowMask(GameConfig.LoadingImage.Random());
            }

            var msg = Data.GetString("Load");
            await 0;

            Game.Load(wgFile.number, wgFile.type);
        }

        private List<WgSaveLoadFile> fileObjects = new List<WgSaveLoadFile>();

        IEnumerator CreateCells(SaveType type)
        {
            for (int i = 0; i < GameConfig.SaveFileMaxCount; i++)
            {
                var path = GameConfig.GetSaveFilePath(type, i + 1, modPath);
                if (Platform.IsSaveFileExist(path))
                {
                    var go = Instantiate(filePrefab, filesParent, false);
                    // Remembers the first cell created across all three passes, so with no auto
                    // saves it becomes the first fast or manual cell.
                    if (first == null)
                    {
                        first = go;
                    }
                    go.platform = Platform;
                    go.type = type;
                    go.number = i + 1;
                    // The enum name plus the slot number names the object; for example, Fast slot
                    // 2 becomes "Fast2".
                    go.name = go.type.ToString("g") + go.number;
                    go.onSelected += OnSeletedFileCell;
                    fileObjects.Add(go);
                    count++;
                }
            }

            if (type == SaveType.Auto)
                StartCoroutine(CreateCells(SaveType.Fast));
            else if (type == SaveType.Fast)
                StartCoroutine(CreateCells(SaveType.Manual));
            else if (count == 0 && NoFile != null)
            {
                string txt = "沒有存檔";
                txt = Data.GetString("NoFile");

                NoFile.text = txt;
                NoFile.gameObject.SetActive(true);
            }
            else
            {
                StartCoroutine(DisplayCells());
            }
            inputSelectable.ResetInputNavations();
            yield return null;
        }

        IEnumerator DisplayCells()
        {
            foreach (var go in fileObjects)
            {
                // The frame wait before each Display spreads the work over frames, and onClick is
                // attached only after its cell is displayed.
                yield return null;
                go.Display();
                go.onClick += OnClick;
            }
            yield return null;
        }
    }
}
