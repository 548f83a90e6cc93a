/*
 * A tab strip that highlights the selected button. A selected button turns red and tweens to
 * EnterScale; a deselected one turns white and tweens back to defaultScale, both over EffectTime
 * seconds with DOTween.
 */
using DG.Tweening;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgInputSelect : UITabs
    {
        [SerializeField]
        private float defaultScale = 1f;
        [SerializeField]
        private float EnterScale = 1.1f;
        [SerializeField]
        private float EffectTime = 0.5f;

        [SerializeField]
        private Text keyboardText;
        [SerializeField]
        private Text joystickText;

        [SerializeField]
        private System.Collections.Generic.List<WgButton> buttons;

        protected override void Start()
        {
            base.Start();
            // Replaces the serialized list with every WgButton found on this object and its
            // children.
            buttons = GetComponentsInChildren<WgButton>().ToList();

            foreach (var item in buttons)
            {
                // Each lambda captures its own loop item, so every listener acts on its own
                // button.
                item.SelectEvent.AddListener(() => OnSelect(item));
                item.DeselectEvent.AddListener(() => OnDeselect(item));
            }
        }

        private void OnSelect(WgButton btn)
        {
            btn.GetComponentInChildren<Text>().color = Color.red;
            btn.transform.DOScale(EnterScale, EffectTime);
        }

        private void OnDeselect(WgButton btn)
        {
            btn.GetComponentInChildren<Text>().color = Color.white;
            btn.transform.DOScale(defaultScale, EffectTime);
        }
    }
}
