/*
 * Maps blacksmith tab indices 0 to 4 to the forge, quench, repair, decompose and reforge forms,
 * and opens the help page that matches whichever of them is open.
 */
using System;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class UIBlacksmithController: UIBaseTabController
    {
        /// <summary>
        /// The getter builds a new array on every read, and its order is the tab index order that
        /// OnTabChanged uses.
        /// </summary>
        protected override Type[] type => new Type[] 
        {
            typeof(UIForge),
            typeof(UIQuench),
            typeof(UIRepair),
            typeof(UIDecompose),
            typeof(UIReforge)
        };

        public override void OpenHelp()
        {
            // The forge page is also the result when no form is open or the open form is none of
            // the five types.
            HelpCatalogType curCatalog = HelpCatalogType.Blacksmith_Forge;
            if (uiForm is UIForge)
                curCatalog = HelpCatalogType.Blacksmith_Forge;
            else if (uiForm is UIQuench)
                curCatalog = HelpCatalogType.Blacksmith_Quench;
            else if (uiForm is UIRepair)
                curCatalog = HelpCatalogType.Blacksmith_Repair;
            else if (uiForm is UIDecompose)
                curCatalog = HelpCatalogType.Blacksmith_Decompose;
            else if (uiForm is UIReforge)
                curCatalog= HelpCatalogType.Blacksmith_Reforge;
            Game.UI.ShowHelp(curCatalog);
        }
    }
}
