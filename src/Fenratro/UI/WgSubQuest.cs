/*
 * Quest row that sets its name text and picks one of four serialized sprites by quest state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    class WgSubQuest : MonoBehaviour
    {
        [SerializeField]
        private Image IconImage;
        [SerializeField]
        private Sprite Completed;
        [SerializeField]
        private Sprite Failed;
        [SerializeField]
        private Sprite InProgress;
        [SerializeField]
        private Sprite None;
        [SerializeField]
        private Text NameText;

        public void SetData(Data.QuestItem data)
        {
            // Unlike WgSideQuest, a None state still shows the row with the None sprite, and this
            // sets sprite rather than overrideSprite.
            NameText.text = data.Name;
            switch (data.CurrentType)
            {
                // Any state outside the four listed leaves the icon sprite unchanged.
                default:
                    break;
                case Data.QuestState.Completed:
                    IconImage.sprite = Completed;
                    break;
                case Data.QuestState.Failed:
                    IconImage.sprite = Failed;
                    break;
                case Data.QuestState.InProgress:
                    IconImage.sprite = InProgress;
                    break;
                case Data.QuestState.None:
                    IconImage.sprite = None;
                    break;
            }
        }
    }
}
