/*
 * Quest detail panel that shows a description and fills a fixed set of side-quest slots, collected
 * under content when it wakes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgQuestTip : UIWidget
    {
        public List<WgSideQuest> sides = new List<WgSideQuest>();
        [SerializeField]
        private Text descText;
        [SerializeField]
        private Text stepText;
        [SerializeField]
        private RectTransform content;

        public System.Func<string, string> getStringTable = null;

        protected override void Awake()
        {
            base.Awake();
            descText.text = "";
            // Inactive slots are included, and all start hidden until UpdateTips fills them.
            sides = content.GetComponentsInChildren<WgSideQuest>(true).ToList();
            sides.ForEach(item =>
            {
                item.gameObject.SetActive(false);
            });
        }

        protected override void Start()
        {
            stepText.text = getStringTable?.Invoke("QuestStep");
        }

        public void UpdateTips(string[] datas, List<Data.QuestItem> sideQuest)
        {
            // datas[1] holds the description, with <br> tags turned into line breaks, so datas
            // needs at least two entries.
            descText.text = getStringTable?.Invoke("QuestDescTitle") + "： \n\n" + datas[1].Replace("<br>", "\n");

            if (sideQuest != null && sideQuest.Count > 0)
                stepText.gameObject.SetActive(true);
            else
                stepText.gameObject.SetActive(false);

            // The slot count limits what is shown: with 3 slots and 2 side quests, slots 0 and 1
            // are updated and slot 2 is hidden; quests past the last slot are not shown.
            for (int i = 0; i < sides.Count; i++)
            {
                if (sideQuest != null && i < sideQuest.Count)
                {
                    sides[i].UpdateTip(sideQuest[i]);

                }
                else
                {
                    sides[i].gameObject.SetActive(false);

                }
            }
        }
    }
}
