/*
 * A ScrollRect2 that zooms its content with the scroll wheel instead of scrolling it, clamped to a
 * serialized min/max range, and that can set both scrollbars from a content-space position. Awake
 * caches the reciprocal of the content width for SetScrollBar.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    public class TreeScrollRect : ScrollRect2
    {
        [Serializable]
        struct RangeClass
        {
            public float min;
            public float max;
        }
        [SerializeField] RangeClass rangeScale;
        float denominator = 0;

        protected override void Awake()
        {
            base.Awake();
            // Cached once, so later changes to the content width are not seen by SetScrollBar.
            denominator = 1f / content.sizeDelta.x;
        }

        public void SetScrollBar(Vector2 pos)
        {
            if (horizontalScrollbar == null || verticalScrollbar == null)
                return;
            var size = content.sizeDelta;
            // Shifts a centered position into the range 0 to 1. For example, with width 1000 and
            // pos.x 0, (0 + 500) / 1000 gives 0.5.
            var sx = Mathf.Clamp01((pos.x + size.x * 0.5f) * denominator);
            var sy = Mathf.Abs(pos.y + size.y * 0.5f);
            sy = Mathf.Clamp01(sy / size.y);
            horizontalScrollbar.value = sx;
            verticalScrollbar.value = sy;
        }

        public override void OnScroll(PointerEventData data)
        {
            Vector2 templ = data.scrollDelta;
            // The wheel delta is negated, so a delta of 1 lowers the scale by 0.05 and a delta of
            // -1 raises it by 0.05.
            templ.y *= -1;
            var scale = content.localScale;
            scale += new Vector3(templ.y, templ.y, 0) * 0.05f;
            SetLocalScale(scale);
        }

        /// <summary>
        /// Only x is tested against the range, the clamped value is written to both x and y, and z
        /// is left unchanged.
        /// </summary>
        void SetLocalScale(Vector3 scale)
        {
            if (scale.x > rangeScale.max)
            {
                scale.x = scale.y = rangeScale.max;
            }
            if (scale.x < rangeScale.min)
            {
                scale.x = scale.y = rangeScale.min;
            }
            if (scale != content.localScale)
                content.localScale = scale;
        }
    }
}
