/*
 * Row button in a tree. SetCell fills it from a TreeNode, indents its content by rank, shows its
 * background only for ranks other than 0, and hooks confirm to toggle expansion. Toggling shows or
 * hides the direct children and passes the change to children that are themselves expanded. It
 * also rotates the arrow.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTreeCell : WgButton
    {
        [SerializeField]
        private string id;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Text text;
        [SerializeField]
        private GameObject background;
        [SerializeField]
        private RectTransform arrow;
        [SerializeField]
        private RectTransform anchor;

        [SerializeField]
        private float rotateTime = 0.5f;

        /// <summary>
        /// These are the cells this row shows or hides. The tree view fills the list for top-level
        /// rows.
        /// </summary>
        public List<WgTreeCell> Childrens;

        private bool isExpanded;

        public string ID { get => id; }

        public void SetCell(TreeNode node)
        {
            id = node.ID;
            // The indent is 40 units per rank, so rank 2 gives a left offset of 80.
            anchor.offsetMin = new Vector2(40 * node.Rank, anchor.offsetMin.y);
            icon.sprite = node.Sprite;
            text.text = node.Name;
            bool cellActive = node.Rank != 0;
            background.SetActive(cellActive);
            Confrim.DownEvent.AddListener(OnConfrimDown);
        }

        private void OnConfrimDown()
        {
            // Rows with no children have nothing to toggle, so their isExpanded stays false.
            if (Childrens == null || Childrens.Count == 0)
                return;

            isExpanded = !isExpanded;
            ChangeChildrensState(isExpanded);
        }

        private void ChangeChildrensState(bool value)
        {
            if (Childrens == null) return;
            for (int i = 0; i < Childrens.Count; i++)
            {
                Childrens[i].gameObject.SetActive(value);
                // Expanded children carry the change to their own children, so collapsing hides
                // the whole branch, and re-expanding brings back the branches that were open.
                if (Childrens[i].isExpanded)
                    Childrens[i].ChangeChildrensState(value);
            }
            //Rotate Arrow obj
            RotateArrow(value);
        }
        /// <summary>
        /// The arrow turns to 180 degrees when expanded and to 270 degrees when collapsed, over
        /// rotateTime.
        /// </summary>
        private void RotateArrow(bool value)
        {
            if (value)
                arrow.transform.DORotate(new Vector3(0, 0, 180), rotateTime);
            else
                arrow.transform.DORotate(new Vector3(0, 0, 270), rotateTime);
        }
    }
}
