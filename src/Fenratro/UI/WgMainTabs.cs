/*
 * A tab strip whose tabs are built as WgMainTabButtons, which lets callers set per-tab hints by
 * index.
 */
namespace Fenratro.UI
{
    using UnityEngine;
    using UnityEngine.UI;

    public class WgMainTabs : UITabs
    {
        protected override void InitTabs()
        {
            base.InitTabs<WgMainTabButtons>();
        }

        #region Method
        /// <summary>
        /// Each tab must be a WgMainTabButtons; any other type makes the cast null.
        /// </summary>
        public void SetNewHint(int tabIndex, bool isShow, string hintText)
        {
            (Tabs[tabIndex] as WgMainTabButtons).SetHint(hintText, isShow);
        }

        #endregion
    }
}
