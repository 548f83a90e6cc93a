/*
 * An edge widget stretched between two positions. Calculate centres it at the midpoint, rotates it
 * about Z to the source-to-target angle, and sets its width to the distance minus nodeSize at each
 * end. ChangeOpen swaps the sprite and recolours the arrow for the open and closed states.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public abstract class WgTreeEdge : UIWidget
    {
        [SerializeField]
        protected Sprite openImage;

        [SerializeField]
        protected Sprite image;

        [SerializeField]
        protected Image arrow;

        private const float ColorBvalue = 0.6862745f;

        public float nodeSize;

        public void ShowArrow(bool isShow)
        {
            if (arrow != null)
            {
                arrow.gameObject.SetActive(isShow);
            }
        }

        public virtual void ChangeOpen(bool isOpen)
        {
            if (isOpen)
            {
                SetImage(openImage);

                if (arrow != null)
                {
                    arrow.color = new Color(0f, 1f, ColorBvalue, 1f);
                }
            }
            else
            {
                SetImage(image);
                if (arrow != null)
                {
                    arrow.color = new Color(0f, 0f, 0f, 1f);
                }
            }
        }

        public void Calculate(Vector3 source, Vector3 target)
        {
            var midPos = (source + target) * 0.5f;
            transform.localPosition = midPos;
            var angle = CalculateAngle(source, target);
            transform.localRotation = Quaternion.AngleAxis(angle, Vector3.forward);
            float dis = CalculateDis(source, target);
            // Example: source (0,0), target (100,0) and nodeSize 10 give midpoint (50,0), angle 0
            // and width 80. Points 15 apart give -5, so the width falls back to 1.
            if (dis > 0)
            {
                GetComponent<RectTransform>().sizeDelta = new Vector2(dis, GetComponent<RectTransform>().sizeDelta.y);
            }
            else
            {
                GetComponent<RectTransform>().sizeDelta = new Vector2(1, GetComponent<RectTransform>().sizeDelta.y);
            }
        }

        public float CalculateDis(Vector3 source, Vector3 target)
        {
            return (source - target).magnitude - nodeSize * 2f;
        }

        protected float CalculateAngle(Vector3 form, Vector3 to)
        {
            var x = to.x - form.x;
            var y = to.y - form.y;
            // Atan2 covers all four quadrants, so a target straight below the source gives -90
            // degrees.
            return Mathf.Rad2Deg * Mathf.Atan2(y, x);
        }

        protected void SetImage(Sprite sprite)
        {
            // A null sprite leaves the current override in place.
            if (sprite != null)
            {
                GetComponent<Image>().overrideSprite = sprite;
            }
        }
    }
}
