/*
 * Displays one skill-tree node: its icon, name, point cost, a colour tint on a yin-yang image, and
 * a look set by the node's type. ChangeImage greys the name and icon only for None, shows at most
 * one of the none, can-click and clicked frames, and shows the yin-yang image only for Clicked. A
 * start node gets an endlessly spinning effect, but Start begins the spin only if the effect is
 * already active at that moment.
 */
using DG.Tweening;
using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgSkillNode : WgTreeNode
    {
        [SerializeField]
        protected Image noneImage;
        [SerializeField]
        protected Image canClickImage;
        /// <summary>
        /// Grey used for the name while the node type is None; other types use white.
        /// </summary>
        [SerializeField]
        private Color textColor = new Color(0.5647f, 0.5647f, 0.5647f);
        [SerializeField]
        protected Text nodeName;
        [SerializeField]
        protected Text needPoint;
        [SerializeField]
        protected Image startNodeEffect;
        [SerializeField]
        protected Image selectImage;
        [SerializeField]
        protected Image yinAndYangImage;

        protected override void Start()
        {
            base.Start();

            if (startNodeEffect == null) return;
            if (startNodeEffect.gameObject.activeSelf)
            {
                // Incremental looping adds another 180 degrees every 3-second cycle, so the effect
                // keeps turning rather than snapping back.
                startNodeEffect.transform.DORotate(new Vector3(0, 0, 180), 3, RotateMode.Fast)
                               .SetLoops(-1, LoopType.Incremental)
                               .Play();
            }
        }

        /// <summary>
        /// ChangeImage runs last, after SetIcon, so the type-based icon tint is what remains.
        /// </summary>
        public void Ini(Sprite sprite, string name, string needPoints, eSkillNodeType eType, Color yinAndYangColor)
        {
            SetIcon(sprite);
            SetName(name);
            SetYinAndYangImage(yinAndYangColor);
            needPoint.text = needPoints;
            this.ChangeImage(eType);
        }

        public void SetName(string name)
        {
            nodeName.text = name;
        }

        public void SetYinAndYangImage(Color color)
        {
            yinAndYangImage.color = color;
        }

        public override void ChangeImage(eSkillNodeType eType)
        {
            nodeName.color = eType == eSkillNodeType.None ? textColor : Color.white;
            iconImage.color = eType == eSkillNodeType.None ? defColor : Color.white;
            // Every frame is hidden first, so after the switch exactly one is visible for the
            // three listed types and none for any other value.
            CloseAllImage();
            switch (eType)
            {
                case eSkillNodeType.None:
                    noneImage.gameObject.SetActive(true);
                    break;
                case eSkillNodeType.CanClick:
                    canClickImage.gameObject.SetActive(true);
                    break;
                case eSkillNodeType.Clicked:
                    clickedImage.gameObject.SetActive(true);
                    break;
            }
            yinAndYangImage.gameObject.SetActive(eType == eSkillNodeType.Clicked);
        }

        /// <summary>
        /// Only toggles visibility; the spin is started in Start, not here.
        /// </summary>
        public void SetAsStartNode(bool isStartNode)
        {
            startNodeEffect.gameObject.SetActive(isStartNode);
        }

        public override void SetSelectImageColor(eSkillNodeType eType)
        {
            if (selectImage == null) return;

            switch (eType)
            {
                case eSkillNodeType.None:
                    // Unreachable nodes get a faint selection highlight at quarter alpha; CanClick
                    // and Clicked get a fully opaque one.
                    selectImage.color = new Color(1, 1, 1, 0.25f);
                    return;
                case eSkillNodeType.CanClick:
                case eSkillNodeType.Clicked:
                    selectImage.color = new Color(1, 1, 1, 1);
                    return;
            }
        }

        private void CloseAllImage()
        {
            noneImage.gameObject.SetActive(false);
            canClickImage.gameObject.SetActive(false);
            clickedImage.gameObject.SetActive(false);
        }
    }

}
