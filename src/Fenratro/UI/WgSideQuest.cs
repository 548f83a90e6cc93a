/*
 * Side-quest row that shows a quest's name with a colour and icon chosen by its state, and hides
 * itself for quests in state None.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSideQuest : UIWidget
    {
        public QuestItem Questitem { get; private set; }
        [SerializeField]
        private Text sideQuestName;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Sprite completedIcon;
        [SerializeField]
        private Sprite inProgressIcon;
        [SerializeField]
        private Sprite failIcon;
        [SerializeField]
        private Color completedColor;

        private void UpdateWidget(string name, Color textColor, Sprite sprite)
        {
            sideQuestName.text = name;
            sideQuestName.color = textColor;
            // A null sprite is logged and the previous icon stays.
            if (sprite != null)
                icon.overrideSprite = sprite;
            else
                Fenratro.Logger.Log(" WgSide Sprite is null!!");
        }
        public void UpdateTip(QuestItem item)
        {
            Questitem = item;
            string name = item.Name;
            Color color = Color.white;
            // White and the in-progress icon are the defaults for any state other than None,
            // Completed and Failed.
            Sprite sprite = inProgressIcon;
            if (item.CurrentType == QuestState.None)
            {
                // Returns before UpdateWidget, so the hidden row keeps its previous text and icon.
                gameObject.SetActive(false); return;
            }
            else if (item.CurrentType == QuestState.Completed)
            {
                color = completedColor;
                sprite = completedIcon;
            }
            else if (item.CurrentType == QuestState.Failed)
            {
                color = Color.red;
                sprite = failIcon;
            }
            UpdateWidget(name, color, sprite);

            // Reactivates a row that an earlier None update hid.
            if (!gameObject.activeSelf)
                gameObject.SetActive(true);
        }
    }
}
