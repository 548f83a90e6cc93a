/*
 * Builds a two-level help catalog from the HelpCatalogType enum and the HelpItem records in game
 * data, and reports it to the view through public delegates. The constructor caches the HelpItems.
 * UpdateTree turns the enum values into parent and child TreeNodes and passes the list to
 * GenerateTreeView. A child node's ConfrimDown callback sends its title, image and matching items
 * to OnHelpCellClick. ExtendTreeNode reuses the built nodes, so it finds nothing until UpdateTree
 * has run.
 */
using Fenratro.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// 遊戲指南Controller
    /// </summary>
    public class HelpController : MonoBehaviour
    {
        #region Action
        /// <summary>
        /// 產生目錄
        /// </summary>
        public Action<List<TreeNode>> GenerateTreeView;

        /// <summary>
        /// 產生左邊觸發的Action(產生右邊Cell)
        /// </summary>
        public Action<string, Sprite, List<HelpItem>> OnHelpCellClick;

        public Action<TreeNode> EntendTree;
        #endregion

        List<HelpItem> helpList = new List<HelpItem>();
        List<TreeNode> helpTreeNodes = new List<TreeNode>();

        Sprite CatalogSprite1;
        Sprite CatalogSprite2;
        StringTableController StringTable;

        //初始化
        public HelpController(Sprite s1, Sprite s2)
        {
            StringTable = new StringTableController();
            CatalogSprite1 = s1;
            CatalogSprite2 = s2;

            GetHelpItm();
        }

        /// <summary>
        /// Replaces the cache with the Value of each entry from the data store; later data changes
        /// are seen only if this runs again.
        /// </summary>
        private void GetHelpItm()
        {
            helpList = new List<HelpItem>();
            foreach (var item in Game.Data.Get<HelpItem>())
            {
                helpList.Add(item.Value);
            }
        }

        #region Generate Tree View

        /// <summary>
        /// Enum values below 100 become top-level nodes, and a value of 100 or more becomes a child
        /// of the node whose ID is the value divided by 100, for example 203 under node 2.
        /// Enum.GetValues returns non-negative values in ascending order, so parents are added
        /// before their children. A child whose parent is missing is dropped by the
        /// null-conditional Add.
        /// </summary>
        public void UpdateTree()
        {
            //從列表依序生成樹狀目錄
            //ID -> Name
            //CatalogType -> Type
            foreach (HelpCatalogType type in Enum.GetValues(typeof(HelpCatalogType)))
            {
                int typeInt = (int)type;
                string catalogName = StringTable[$"HelpCatalogType{typeInt}"];

                if (typeInt < 100)
                {
                    TreeNode fatherNode = new TreeNode()
                    {
                        ID = typeInt.ToString(),
                        Rank = 0,
                        Sprite = CatalogSprite1,
                        Name = catalogName,
                    };
                    helpTreeNodes.Add(fatherNode);
                }
                else
                {
                    TreeNode childNode = new TreeNode()
                    {
                        ID = typeInt.ToString(),
                        Rank = 1,
                        Sprite = CatalogSprite2,
                        Name = catalogName,
                        ConfrimDown = delegate ()
                        {
                            //加入點擊事件
                            string spritePath = string.Format(GameConfig.HelpImagePath, typeInt);
                            // The image is loaded on each click rather than while the tree is
                            // built, with the enum number filling the path format.
                            Sprite sprite = Game.Resource.Load<Sprite>(spritePath);

                            // The captured enum value selects only this entry's items, and the
                            // list is rebuilt on every click.
                            List<HelpItem> selectedList = helpList.Where(x => x.CatalogType == type).ToList();
                            OnHelpCellClick?.Invoke(catalogName, sprite, selectedList);
                        }
                    };

                    helpTreeNodes.Find(n => n.ID == (typeInt / 100).ToString())?.Childrens.Add(childNode);
                }
            }

            GenerateTreeView?.Invoke(helpTreeNodes);
        }

        /// <summary>
        /// Opens the parent category through EntendTree and then runs the child's click callback,
        /// as if the user had selected it. It returns quietly when either node is missing.
        /// </summary>
        public void ExtendTreeNode(HelpCatalogType type)
        {
            int parentType = (int)type / 100;
            TreeNode fatherNode = helpTreeNodes.Find(n => n.ID == parentType.ToString());
            if (fatherNode == null)
                return;

            EntendTree?.Invoke(fatherNode);

            TreeNode childNode = fatherNode.Childrens.Find(n => n.ID == ((int)type).ToString());
            if (childNode == null)
                return;

            childNode.ConfrimDown?.Invoke();
        }

        #endregion
    }
}
