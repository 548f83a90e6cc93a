/*
 * Lays out a grid of dropped items. SetDropItem appends one cell per item and amount pair cloned
 * from a template. PlayTween builds a sequence that slides and fades every child cell in, each
 * starting itemTweenGap seconds after the previous one. Awake clears the grid's children only in
 * play mode, so cells placed in the editor are kept there. SetDummyData and Tween are inspector
 * buttons for trying the layout.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;
using static Fenratro.Data.InventoryEx;

namespace Fenratro.UI
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public class WgDropItem : UIWidget
    {
        [SerializeField]
        private Sprite[] typeIcon;

        [SerializeField]
        private WgDropItemCell template;

        /// <summary>
        /// Stagger between cells in PlayTween: cell i starts after i times this value.
        /// </summary>
        [SerializeField]
        private float itemTweenGap = 0.1f;

        [SerializeField]
        private float itemTweenPositionDuration = 0.2f;

        private GridLayoutGroup gridLayout;

        protected override void Awake()
        {
            base.Awake();

            gridLayout = GetComponent<GridLayoutGroup>();
            if (Application.isPlaying == true)
            {
                foreach (var item in gridLayout.transform)
                {
                    ((Transform)item).Destroy();
                }
            }
        }

        public void SetDropItem(System.Collections.Generic.List<(InventoryEx item, int amount)> drop)
        {
            // Cells are appended, and any children already in the grid stay.
            for (int i = 0; i < drop.Count; i++)
            {
                var obj = template.Instantiate();
                obj.gameObject.SetActive(true);
                obj.transform.SetParent(gridLayout.transform);
                // The icon index is the item type divided by 100 minus one, so a type of 300 uses
                // typeIcon[2].
                int idx = (int)drop[i].item.Item.Type / 100 - 1; //itemTypeStart

                obj.SetData(typeIcon[idx], drop[i].item.Item.Name, drop[i].amount);
            }
        }

        public Sequence PlayTween()
        {
            Sequence sequence = DOTween.Sequence();
            for (int i = 0; i < gridLayout.transform.childCount; i++)
            {
                WgDropItemCell obj = gridLayout.transform.GetChild(i).GetComponent<WgDropItemCell>();
                // Joined tweens run in parallel, and the per-cell delay makes the stagger; with a
                // 0.1 gap the fourth cell starts at 0.3 seconds.
                sequence.Join(obj.PlayTween(20f, 0.2f).SetDelay(itemTweenGap * i));
            }
            return sequence;
        }

        [Button]
        public void SetDummyData()
        {
            System.Collections.Generic.List<(InventoryEx item, int amount)> list = new System.Collections.Generic.List<(InventoryEx item, int amount)>();
            for (int i = 0; i < 10; i++)
            {
                InventoryEx item = new InventoryEx
                {
                    ItemId = "it40101"
                };
                list.Add((item, UnityEngine.Random.Range(1, 50)));
            }
            SetDropItem(list);
        }

        [Button]
        public void Tween()
        {
            PlayTween().Play();
        }
    }
}
