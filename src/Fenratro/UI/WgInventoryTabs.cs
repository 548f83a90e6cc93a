/*
 * Extends the tab strip with per-tab new markers, per-tab enabling and default selection. Awake
 * pairs each tab with the first Text under it, and SetNewIconState toggles that Text's parent to
 * show or hide the marker.
 */
namespace Fenratro.UI
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class WgInventoryTabs : UITabs
    {
        List<Text> newIcons = new List<Text>();
        public WgInventoryTabs() : base() { }

        protected override void Awake()
        {
            base.Awake();
            // Relies on base.Awake having filled Tabs, and keeps newIcons index-aligned with Tabs.
            for (int i = 0; i < Tabs.Count; i++)
            {
                var text = Tabs[i].GetComponentInChildren<Text>();
                newIcons.Add(text);
            }
        }
        public void SetNewIconState(int index, int count)
        {
            if (count > 0)
            {
                // The count only decides visibility; the marker text is blanked rather than
                // showing the number.
                newIcons[index].text = string.Empty;
                newIcons[index].transform.parent.gameObject.SetActive(true);
            }
            else
            {
                newIcons[index].transform.parent.gameObject.SetActive(false);
            }
        }
        public void SetTabState(int index, bool interactable)
        {
            Tabs[index].Interactable = interactable; ;
        }

        /// <summary>
        /// Confirms the first interactable tab. For example, with tabs [off, on, on] it confirms
        /// index 1 and returns true; when no tab is interactable, i ends at Tabs.Count and the
        /// method returns false.
        /// </summary>
        public bool SetDefaultSeletedTab()
        {
            int i = 0;

            foreach (var item in Tabs)
            {
                if (item.Interactable)
                {
                    OnConfrimDown(item, i);
                    break;
                }

                i++;
            }

            return i < Tabs.Count;
        }

        #region Field
        [SerializeField]
        private Text inventoryTypeName;
        #endregion

        #region Method
        public void SetTypeName(string typeName)
        {
            if (inventoryTypeName != null)
            {
                inventoryTypeName.text = typeName;
            }
        }
        #endregion
    }
}
