/*
 * Tree node widgets for the talent screen. WgTreeNode tints its icon and toggles a clicked overlay
 * according to an eSkillNodeType. WgTalentNode adds a scale tween on select and deselect, node
 * sizes and learned-frame sprites chosen by the sprite's name, explicit four-way navigation, and a
 * looping fade on a shiny image while the node is CanClick.
 */
using DG.Tweening;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public abstract class WgTreeNode : WgButton
    {
        [SerializeField]
        protected Image iconImage;
        [SerializeField]
        protected GameObject clickedImage;
        /// <summary>
        /// Icon tint for nodes in the None state; every other state uses white.
        /// </summary>
        [SerializeField]
        protected Color defColor = new Color(0.275f, 0.275f, 0.275f, 1f);

        /// <summary>
        /// A null sprite keeps the current override sprite and only logs a message.
        /// </summary>
        public void SetIcon(Sprite sprite)
        {
            if (sprite != null)
            {
                iconImage.overrideSprite = sprite;
                return;
            }
            Logger.Log(name + "SetIcon Error", Logger.LogLevel.MESSAGE, "white");
        }

        public virtual void ChangeImage(eSkillNodeType eType)
        {
            iconImage.color = eType == eSkillNodeType.None ? defColor : Color.white;
            // The clicked overlay shows only for the Clicked state.
            clickedImage.SetActive(eType == eSkillNodeType.Clicked);
        }

        public virtual void SetSelectImageColor(eSkillNodeType eType)
        {
        }
    }

    public class WgTalentNode : WgTreeNode
    {
        private float zoomSize = 1.5f;
        private float dur = 0.1f;

        private Vector2 defSize;
        private Vector2 defClickSize;
        private Vector2 defShinySize;
        private RectTransform iconRect;
        private RectTransform clickRect;
        private RectTransform shinyRect;

        [SerializeField]
        private Image shinyImage;

        private Sequence sequence;

        /// <summary>
        /// Caches the icon and clicked rects and their starting sizes, then hooks selection events
        /// to the scale tweens.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            iconRect = iconImage.GetComponent<RectTransform>();
            clickRect = clickedImage.GetComponent<RectTransform>();
            defSize = iconRect.sizeDelta;
            defClickSize = clickRect.sizeDelta;

            DeselectEvent.AddListener(ExitAnimation);
            SelectEvent.AddListener(EnterAnimation);
        }

        /// <summary>
        /// sprite must be non-null, since its name is read; names containing 7001 get a 64 by 64
        /// node, all others 112 by 112.
        /// </summary>
        public void SetSize(Sprite sprite)
        {
            //7001科技 使用新的圖示分切大小去顯示
            if (sprite.name.Contains("7001"))
            {
                GetComponent<RectTransform>().sizeDelta = new Vector2(64, 64);
            }
            else
            {
                GetComponent<RectTransform>().sizeDelta = new Vector2(112, 112);
            }
        }

        /// <summary>
        /// Chooses the learned frame the same way as SetSize: 7001 sprites get the second learned
        /// frame at 79 by 85, others the standard frame at 112 by 112.
        /// </summary>
        public void SetClickedImage(Sprite sprite)
        {
            //7001科技 使用新的圖示分切大小去顯示
            if (sprite.name.Contains("7001"))
            {
                clickedImage.GetComponent<Image>().sprite = Game.Resource.Load<Sprite>("UI/Sprite/TalentTree/Img_TalentNodeLearned2.png");
                clickedImage.GetComponent<RectTransform>().sizeDelta = new Vector2(79, 85);
            }
            else
            {
                clickedImage.GetComponent<Image>().sprite = Game.Resource.Load<Sprite>("UI/Sprite/TalentTree/Img_TalentNode_Learned.png");
                clickedImage.GetComponent<RectTransform>().sizeDelta = new Vector2(112, 112);
            }
        }

        /// <summary>
        /// Selection scales the node to 1.3 over dur (0.1 s); deselection scales it back to 1 over
        /// the same time.
        /// </summary>
        private void EnterAnimation()
        {
            this.transform.DOScale(1.3f, dur);
        }

        private void ExitAnimation()
        {
            this.transform.DOScale(1, dur);
        }

        /// <summary>
        /// A null list switches to automatic navigation; otherwise the list needs at least four
        /// entries, read in order up, down, left, right.
        /// </summary>
        public void SetNavigation(List<GameInput.InputNavigation> navigations)
        {
            var selfNav = GetComponent<GameInput.InputNavigation>();
            if (navigations == null)
            {
                selfNav.m_Mode = GameInput.InputNavigation.Mode.Automatic;
                return;
            }

            selfNav.m_Mode = GameInput.InputNavigation.Mode.Explicit;
            selfNav.m_SelectOnUp = navigations[0];
            selfNav.m_SelectOnDown = navigations[1];
            selfNav.m_SelectOnLeft = navigations[2];
            selfNav.m_SelectOnRight = navigations[3];
        }

        /// <summary>
        /// Only CanClick shines; every other state stops and hides the shine.
        /// </summary>
        public override void ChangeImage(eSkillNodeType eType)
        {
            base.ChangeImage(eType);
            if( eType == eSkillNodeType.CanClick)
                StartShining();
            else
                StopShining();
        }

        /// <summary>
        /// Without shinyImage nothing happens. The sequence is built once, fading shinyImage alpha
        /// to 1 over 2 s and looping back and forth forever (-1 loops, Yoyo); later calls just play
        /// the existing sequence.
        /// </summary>
        private void StartShining()
        {
            if (shinyImage == null)
            {
                return;
            }
            shinyImage.gameObject.SetActive(true);
            if (sequence == null)
            {
                sequence = DOTween.Sequence();
                Tweener tween = shinyImage.DOFade(1, 2F);
                sequence.Append(tween).SetLoops(-1, LoopType.Yoyo);
            }
            sequence.Play();
        }

        /// <summary>
        /// Kills the sequence without completing it and clears the field, so the next StartShining
        /// builds a fresh one; the image is then hidden.
        /// </summary>
        private void StopShining()
        {
            if (shinyImage == null)
                return;

            if (sequence != null)
            {
                sequence.Kill(false);
                sequence = null;
            }

            shinyImage.gameObject.SetActive(false);
        }
    }
}
