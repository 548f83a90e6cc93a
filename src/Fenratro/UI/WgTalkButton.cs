/*
 * SetCellView takes an object array: a bool first item picks selectedColor or white for the label,
 * and a string second item becomes the label. Selecting the button fills the background to 1 over
 * time seconds, and deselecting empties it to 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTalkButton : WgButton
    {
        [SerializeField]//被選定的顏色
        private Color selectedColor = Color.gray;
        [SerializeField]//文字
        private Text text;
        [SerializeField]//特效背景
        private Image backGround;
        [SerializeField]
        private float time;

        public void SetCellView(object param)
        {
            // Any value that is not an object array is ignored.
            if (param is object[] array)
            {
                if (array[0] is bool b)
                {
                    if (b)
                    {
                        text.color = selectedColor;
                    }
                    else
                    {
                        text.color = Color.white;
                    }
                }

                if (array[1] is string message)
                {
                    text.text = message;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            SelectEvent.AddListener(BackgroundEnterAnimation);
            DeselectEvent.AddListener(BackgroundExitAnimation);
        }

        private void BackgroundEnterAnimation()
        {
            backGround.DOFillAmount(1, time);
        }

        private void BackgroundExitAnimation()
        {
            backGround.DOFillAmount(0, time);
        }
    }
}
