/*
 * Shows one help topic: a title, an optional image and a fixed pool of tip cells inside a
 * ScrollRect. SetContent fills the cells in order, hides the rest and jumps to the top, then
 * measures the content to set the step that Scroll uses.
 */
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgHelpPage : UIWidget
    {
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private Text titleText;
        [SerializeField]
        private Image image;
        [SerializeField]
        private List<WgTipCell> cells;

        /// <summary>
        /// Fraction of the scroll range moved per Scroll call; it stays zero until CountScrollValue
        /// has run, so Scroll does nothing before then.
        /// </summary>
        [SerializeField]
        private float scrollValue = 0;
        
        /// <summary>
        /// Next free cell: SetCell advances it, and DisableCells hides every cell from it to the
        /// end.
        /// </summary>
        private int cellIndex = 0;

        public void Init()
        {
            if (image)
            {
                image.gameObject.SetActive(false);
            }

            DisableCells();
            scrollValue = 0;
        }

        public void SetContent(string title, Sprite sprite, List<Data.HelpItem> items)
        {
            if (titleText)
            {
                titleText.text = title;
                // An empty title hides the title text, and a null sprite hides the image.
                titleText.gameObject.SetActive(!title.IsNullOrEmpty());
            }

            if (image)
            {
                image.sprite = sprite;
                image.gameObject.SetActive(sprite != null);
            }

            cellIndex = 0;
            // Items beyond the number of cells are dropped by SetCell.
            if (items.HasData())
            {
                foreach (var item in items)
                {
                    SetCell(item.Icon, item.Title, item.Description);
                }
            }
            DisableCells();

            // The jump to the top happens at once (a y of 1 is the top in normalized position);
            // the step size is known only after the coroutine finishes.
            StartCoroutine(CountScrollValue());
            scrollRect.normalizedPosition = Vector2.up;
        }

        /// <summary>
        /// Turns the layout group off and on, waiting 0.1 s after each change, so the measured
        /// height includes the new cells. The step is one over the number of viewport heights,
        /// rounded up: a content height of 2500 with a viewport of 1000 gives 3 and a step of 1/3.
        /// </summary>
        private System.Collections.IEnumerator CountScrollValue()
        {
            var layout = scrollRect.content.GetComponent<VerticalLayoutGroup>();
            layout.enabled = false;
            yield return new WaitForSeconds(0.1f);
            layout.enabled = true;
            yield return new WaitForSeconds(0.1f);

            float contentHeight = scrollRect.content.GetComponent<RectTransform>().rect.height;
            float viewHeight = scrollRect.viewport.GetComponent<RectTransform>().rect.height;

            int num = Mathf.CeilToInt(contentHeight / viewHeight);
            scrollValue = 1f / num;
        }

        /// <summary>
        /// Positive values move toward the top and negative values toward the bottom, by value
        /// times scrollValue.
        /// </summary>
        public void Scroll(float value)
        {
            scrollRect.normalizedPosition += Vector2.up * value * scrollValue;
        }

        private void SetCell(Sprite sprite, string text1, string text2)
        {
            if (cells.Count <= cellIndex)
            {
                return;
            }

            cells[cellIndex].Image = sprite;
            cells[cellIndex].Text_1 = text1;
            cells[cellIndex].Text_2 = text2;
            cells[cellIndex].gameObject.SetActive(true);

            ++cellIndex;
        }

        private void DisableCells()
        {
            for (int i = cellIndex; i < cells.Count; ++i)
            {
                cells[i].gameObject.SetActive(false);
            }
        }
    }
}
