/*
 * Save screen that lists every manual slot, whether a file exists or not, and writes to the chosen
 * slot. A click raises the Lock overlay and calls SaveFile. The cell's onChanged event then runs
 * CloseLock, which unsubscribes itself, hides the lock and reselects the cell.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Ninject;

using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Platform;

namespace Fenratro.UI
{
    class UISave : UISaveLoad
    {
        [SerializeField]
        protected GameObject Lock;

        private string title = "儲存";

        #region Injections

        [Inject]
        public IPlatform Platform { protected get; set; }

        #endregion

        protected override void Start()
        {
            base.Start();
            StartCoroutine(CreateCells());
            if (titleText != null)
            {
                // If the "Save" entry is missing, title becomes null.
                title = Data.Get<StringTableItem>("Save")?.StringValue;
                titleText.text = title;
            }
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // While the lock is up, all key input is ignored, including cancel, so the screen is
            // not closed by a key mid-save.
            if (Lock.activeSelf)
            {
                return;
            }
            base.OnKeyDown(e);
        }

        IEnumerator CreateCells()
        {
            var fileObjects = new List<WgSaveLoadFile>();
            for (int i = 0; i < GameConfig.SaveFileMaxCount; i++)
            {
                var go = Instantiate(filePrefab, filesParent, false);
                // Slot 1 is the initial selection target held in first.
                if (i == 0)
                {
                    first = go;
                }
                go.platform = Platform;
                go.number = i + 1;
                go.type = SaveType.Manual;
                go.name = go.type.ToString("g") + go.number;
                go.onSelected += OnSeletedFileCell;
                fileObjects.Add(go);
            }
            inputSelectable.ResetInputNavations();

            foreach (var go in fileObjects)
            {
                yield return null;
                go.Display();
                go.onClick += OnClick;
            }
        }

        void OnClick(WgSaveLoadFile wgFile)
        {
            Lock.SetActive(true);
            wgFile.onChanged += CloseLock;
            wgFile.SaveFile();
        }

        void CloseLock(WgSaveLoadFile wgFile)
        {
            // Unsubscribing here makes the handler one-shot, so each save click unlocks exactly
            // once.
            wgFile.onChanged -= CloseLock;
            Lock.SetActive(false);
            wgFile.SelectMe();
        }
    }
}
