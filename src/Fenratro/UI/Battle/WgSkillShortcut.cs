/*
 * Shows one skill shortcut button: the skill's name and icon, a yin-yang marker colour, a movement
 * hint and a mask for a disabled skill. The mask starts hidden in Awake, and destroying the button
 * removes every listener from the DownEvent of the inherited Confrim.
 */
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgSkillShortcut : WgButton
    {
        [SerializeField]
        private Image disabledSkillMask;

        [SerializeField]
        private Image imageSkillIcon;

        [SerializeField]
        private Text textSkillName;

        [SerializeField]
        private Image yinAndYangImage;

        [SerializeField]
        private Image moveCanTip;

        public string TextName { set => textSkillName.text = value; }


        public Sprite SkillIcon
        {
            set
            {
                imageSkillIcon.sprite = value;
                // A null sprite makes the icon fully transparent, so no blank white box is drawn.
                imageSkillIcon.color = value != null ? Color.white : Color.clear;
            }
        }

        /// <summary>
        /// 技能面板左则陰陽標示的顏色
        /// </summary>
        /// <param name="color">
        /// grey; 無效果
        /// blue; 陰
        /// red; 陽
        /// purple; 雙陰陽
        /// yellow; 陰接陽
        /// green; 陽接陰
        /// </param>
        public void SetYinAndYangImage(Color color)
        {
            yinAndYangImage.color = color;
        }

        public void SetMoveIconActive(bool active)
        {
            // Changes the hint only when its state differs, and skips an unassigned hint image.
            if (moveCanTip && moveCanTip.gameObject.activeSelf != active)
            {
                moveCanTip.gameObject.SetActive(active);
            }
        }

        public void SetMaskActive(bool active)
        {
            if (disabledSkillMask)
                disabledSkillMask.gameObject.SetActive(active);
        }

        protected override void Awake()
        {
            base.Awake();
            if (disabledSkillMask)
            {
                disabledSkillMask.gameObject.SetActive(false);
            }
        }

        protected override void OnDestroy()
        {
            Confrim.DownEvent.RemoveAllListeners();
        }
    }
}
