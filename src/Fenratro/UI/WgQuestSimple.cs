/*
 * Widget that shows the tracked quest's name and one cell for each of its sub-quest steps. SetData
 * clears the widget, finds the quest from QuestData.TrackedQuestID and creates one WgSideQuest per
 * step. While each cell is built, the step's CurrentType is set from the completed, in-progress
 * and failed lists in QuestData and then restored. Clear empties the name, destroys the old cells
 * and hides the step label.
 */
using Fenratro.Data;
using Fenratro.GameInput;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    public class WgQuestSimple : UIWidget
    {
        [SerializeField]
        private Text QuestNameText;

        [SerializeField]
        private Text QuestStepLabel;

        [SerializeField]
        private Transform CellsParent;

        [SerializeField]
        private WgSideQuest WgSideQuestPrefab;

        protected override void Awake()
        {
            base.Awake();

            string stepText = "任務步驟";

            stepText = Game.Data.Get<StringTableItem>("QuestStep")?.StringValue;

            QuestStepLabel.text = stepText;
        }

        /// <summary>
        /// Each early return leaves the widget cleared: a null questData, a null tracked id or an
        /// id that Game.Data cannot find.
        /// </summary>
        public void SetData(QuestData questData)
        {
            Clear();
            if (questData == null)
            {
                return;
            }

            var questId = questData.TrackedQuestID;
            if(questId == null)
            {
                return;
            }
            var quest = Game.Data.Get<QuestItem>(questId);
            if (quest == null)
            {
                return;
            }
            if(QuestNameText != null)
            {
                QuestNameText.text = quest.Name;
            }


            // The cells need both the parent and the prefab; without either, only the quest name
            // is shown.
            if (CellsParent != null && WgSideQuestPrefab != null)
            {
                var list = quest.GetSubQuests();
                if (list != null && list.Count > 0)
                {
                    // Clear hid the label, so it reappears only when there is at least one step.
                    QuestStepLabel.gameObject.SetActive(true);
                    // For each step, the state comes from the first list that holds its id:
                    // completed, then in progress, then failed; an id found in none of them gets
                    // None. For example, an id in both the completed and the in-progress lists
                    // shows Completed.
                    foreach (var item in list)
                    {
                        //紀錄 step 的進度狀態
                        var questState = item.CurrentType;
                        //紀錄 step 的 current state 為 None (沒有進度)
                        item.CurrentType = QuestState.None;
                        //判斷 step 的進度狀態
                        if (questData.CompletedQuest.Contains(item.Id))
                        {
                            item.CurrentType = QuestState.Completed;
                        }
                        else if(questData.InProgressQuest.Contains(item.Id))
                        {
                            item.CurrentType = QuestState.InProgress;
                        }
                        else if(questData.FailQuest.Contains(item.Id))
                        {
                            item.CurrentType = QuestState.Failed;
                        }

                        // With worldPositionStays false, each cell keeps the prefab's local layout
                        // under CellsParent.
                        var wgTip = Instantiate(WgSideQuestPrefab, CellsParent, false);
                        // UpdateTip runs while the temporary state is set; afterwards the step's
                        // own CurrentType is put back, so the shared quest data is left as it was.
                        wgTip.UpdateTip(item);

                        //還原 step 的進度狀態
                        item.CurrentType = questState;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the widget; SetData calls it first, so a new quest never shows leftover cells.
        /// </summary>
        private void Clear()
        {
            if (QuestNameText != null)
            {
                QuestNameText.text = string.Empty;
            }
            if (CellsParent != null)
            {
                // The count is taken once, and Destroy only takes effect at the end of the frame,
                // so the children keep their indices while the loop runs.
                int count = CellsParent.childCount;
                if (count > 0)
                {
                    for (int i = 0; i < count; ++i)
                    {
                        Destroy(CellsParent.GetChild(i).gameObject);
                    }
                }
            }

            if (QuestStepLabel != null)
            {
                QuestStepLabel.gameObject.SetActive(false);
            }
        }
    }
}
