/*
 * A single save-slot button. Awake routes the confirm press to onClick and selection to
 * onSelected, and the slot stays non-interactable until Display has run. Display uses the platform
 * to read the slot's file, whose path comes from type, number and the current mod path, and either
 * fills in the text fields or clears them, then enables the slot and raises onChanged. SaveFile
 * asks for confirmation when the file exists, and Save then awaits Game.Save and shows the
 * returned title data. Remove deletes the file and clears the fields.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Platform;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Fenratro.GameInput;

namespace Fenratro.UI
{
    [RequireComponent(typeof(InputNavigation))]
    public class WgSaveLoadFile : WgButton
    {
        /// <summary>
        /// Used with no null check by Display, SaveFile and Remove, so the owner must set it before
        /// calling any of them.
        /// </summary>
        internal IPlatform platform;

        [SerializeField]
        private Text numberText;

        [SerializeField]
        private Text difficulttText;

        [SerializeField]
        private Text titleText;

        [SerializeField]
        private Text fileDateText;

        [SerializeField]
        private Text fileTimeText;

        [SerializeField]
        private Text playTimeLabel;

        [SerializeField]
        private Text playTimeText;

        [SerializeField]
        private Text gameDayText;

        [SerializeField]
        private Text saveTypeText;

        /// <summary>
        /// Indexed 0 to 3 for Easy, Normal, Hard and Master, so it needs four entries whenever a
        /// save of Master difficulty is shown.
        /// </summary>
        [SerializeField]
        private List<Color> difficultyColor;

        /// <summary>
        /// Built fresh on each read, so changing type or number points later calls at a different
        /// file.
        /// </summary>
        private string filePath { get { return GameConfig.GetSaveFilePath(type, number, modPath); } }
        private string modPath;

        public Action<ISimpleSaveData, RectTransform> onSelected;
        public Action<WgSaveLoadFile> onClick;
        public Action<WgSaveLoadFile> onChanged;

        public SaveType type = SaveType.Manual;
        /// <summary>
        /// Stays -1 until the owner assigns a slot number.
        /// </summary>
        public int number = -1;

        /// <summary>
        /// Null when the slot has no file; it is passed as-is to onSelected.
        /// </summary>
        internal TitleSave gameData;

        private StringTableController StringTable;

        protected override void Awake()
        {
            StringTable = new StringTableController();
            // The slot stays unusable until Display has run and its contents are known.
            Interactable = false;

            Confrim.DownEvent.AddListener(() =>
            {
                onClick?.Invoke(this);
            });

            SelectEvent.AddListener(() =>
            {
                onSelected?.Invoke(gameData, GetComponent<RectTransform>());
            });

            // The mod path is fixed when the slot wakes, and every later filePath uses it.
            modPath = Game.Mod.GetCurrentModPath();
            base.Awake();
        }

        protected override void OnDestroy()
        {
            Confrim.DownEvent.RemoveAllListeners();
            SelectEvent.RemoveAllListeners();
            base.OnDestroy();
        }

        /// <summary>
        /// Selects this slot unless another save slot holds the selection. If this slot is already
        /// selected and the EventSystem is not in the middle of a selection change, it is cleared
        /// and selected again so the selection events fire once more.
        /// </summary>
        public void SelectMe()
        {
            var currentObj = EventSystem.current.currentSelectedGameObject;
            if(currentObj == null)
            {
                Select();
                return;
            }

            // GetComponent returns null for a selected object that is not a save slot, and in that
            // case this slot takes the selection.
            var currentWg = currentObj.GetComponent<WgSaveLoadFile>();
            if(currentWg == this &&
                !EventSystem.current.alreadySelecting)
            {
                EventSystem.current.SetSelectedGameObject(null);
                currentWg = null;
            }

            if(currentWg == null)
            {
                Select();
            }
        }

        /// <summary>
        /// A caller that already has the title data can pass it in and skip the file read; Save
        /// passes the result of Game.Save.
        /// </summary>
        public async void Display(TitleSave title = null)
        {
            // Only manual saves show a number, zero-padded to three digits, so 7 shows as "007".
            if (numberText != null
                && type == SaveType.Manual)
                numberText.text = number.ToString("000");
            else if (numberText != null)
                numberText.text = string.Empty;

            // When the file is missing, gameData is cleared and the fields are emptied, but the
            // slot still becomes interactable below.
            if (platform.IsSaveFileExist(filePath))
            {
                if(title == null)
                {
                    title = platform.GetFileInfo(filePath);
                }

                gameData = title;

                TimeSpan totalTime = gameData.TotalTime;
                int day = gameData.DaysFromBeginning;

                QuestItem questItem = null;
                string questId = gameData.TrackedQuestID;
                if (!string.IsNullOrEmpty(questId))
                {
                    questItem = Game.Data.Get<QuestItem>(questId);
                }

                if (difficulttText != null)
                {
                    string difficultyName = string.Empty;
                    var diff = gameData.Difficulty;
                    // None leaves the label empty; other difficulties look up "GameDifficulty"
                    // followed by the enum's integer value.
                    if (diff != GameDifficulty.None)
                        difficultyName = StringTable["GameDifficulty" + (int)diff];
                    difficulttText.text = difficultyName;

                    // Any difficulty outside the four listed ones is shown in white.
                    switch (diff)
                    {
                        case GameDifficulty.Easy:
                            difficulttText.color = difficultyColor[0];
                            break;
                        case GameDifficulty.Normal:
                            difficulttText.color = difficultyColor[1];
                            break;
                        case GameDifficulty.Hard:
                            difficulttText.color = difficultyColor[2];
                            break;
                        case GameDifficulty.Master:
                            difficulttText.color = difficultyColor[3];
                            break;
                        default:
                            difficulttText.color = Color.white;
                            break;
                    }
                }

                // The date and time shown come from the file's timestamp, not from the save data.
                var time = platform.GetFileTimeStamp(filePath);

                // When no tracked quest is found, titleText is not changed and keeps its earlier
                // text.
                if (titleText != null && questItem != null)
                    titleText.text = questItem.Name;
                if (fileDateText != null)
                    fileDateText.text = time.ToString("yyyy/MM/dd");
                if (fileTimeText != null)
                    fileTimeText.text = time.ToString("HH:mm:ss");
                if (playTimeLabel != null)
                {
                    var pt = Game.Data.Get<StringTableItem>("TotalPlayTime");
                    if (pt != null)
                    {
                        playTimeLabel.text = pt.StringValue;
                    }
                }

                // Whole days are added to the hours: 1 day, 3 hours and 5 minutes shows as "27 :
                // 05".
                if (playTimeText != null)
                    playTimeText.text = ((totalTime.Days*24+totalTime.Hours).ToString("00")+" : "+totalTime.Minutes.ToString("00"));
                if (gameDayText != null)
                {
                    // 遊戲進行天數
                    string dfb = Game.Data.Get<StringTableItem>("DayFromBeginning")?.StringValue;
                    // The string-table entry is used as the format string, with the day count as
                    // its argument.
                    gameDayText.text = string.Format(dfb, day);
                }
                if(saveTypeText != null)
                {
                    if(type == SaveType.Manual)
                    {
                        saveTypeText.text = string.Empty;
                    }
                    else
                    {
                        // ToString("g") gives the enum name, so the key is "SaveType" followed by
                        // the type's name.
                        var tpText = Game.Data.Get<StringTableItem>("SaveType" + type.ToString("g"));
                        if (tpText != null)
                        {
                            saveTypeText.text = tpText.StringValue;
                        }
                    }
                }
            }
            else
            {
                gameData = null;
                Empty();
            }

            // Unity's == treats a destroyed object as null, so the slot is not touched if it was
            // destroyed in the meantime, for example during Save's await.
            if(this != null)
            {
                Interactable = true;
                gameObject.SetActive(true);

                onChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// If the file exists, a dialog asks first and its answer is passed to Save; otherwise it
        /// saves at once as if confirmed.
        /// </summary>
        public void SaveFile()
        {
            if (platform.IsSaveFileExist(filePath))
            {
                string overwriteText = "是否覆蓋此存檔？";
                overwriteText = Game.Data.Get<StringTableItem>("OverwriteFile")?.StringValue;

                // Save receives the dialog result, so declining runs only the onChanged branch.
                Game.UI.ShowDialog("", overwriteText, Save);
            }
            else
            {
                Save(true);
            }
        }

        /// <summary>
        /// Set while Game.Save is awaited; calls that arrive meanwhile are dropped, not queued.
        /// </summary>
        private bool isSaving;
        private async void Save(bool ok)
        {
            if (isSaving)
            {
                return;
            }

            isSaving = true;
            if (ok)
            {
                // The task's result is the new title data, so Display shows it without reading the
                // file again.
                var titles = Game.Save(number, type);
                await titles;
                Display(titles.Result);
            }
            else
            {
                // A declined overwrite still raises onChanged, so listeners can react even though
                // nothing was saved.
                onChanged?.Invoke(this);
            }
            isSaving = false;
        }

        /// <summary>
        /// gameData is cleared before the file is deleted; Interactable is left as it is and
        /// onChanged is not raised.
        /// </summary>
        public void Remove()
        {
            gameData = null;
            platform.DeleteFile(filePath);
            Empty();
        }

        /// <summary>
        /// numberText and difficulttText are not cleared, so the slot number and any earlier
        /// difficulty text stay visible.
        /// </summary>
        private void Empty()
        {
            if (titleText != null)
                titleText.text = string.Empty;
            if (fileDateText != null)
                fileDateText.text = string.Empty;
            if (fileTimeText != null)
                fileTimeText.text = string.Empty;
            if (playTimeLabel != null)
                playTimeLabel.text = string.Empty;
            if (playTimeText != null)
                playTimeText.text = string.Empty;
            if (gameDayText != null)
                gameDayText.text = string.Empty;
            if (saveTypeText != null)
                saveTypeText.text = string.Empty;
        }
    }
}
