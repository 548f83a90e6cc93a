/*
 * Pops up a text tip. ShowTip activates it and tweens its uniform scale through the curve. When
 * the sequence completes it hides the tip, restores scale 1 and raises onComplete.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgAlchemyTip : MonoBehaviour
    {
        [SerializeField]
        private Text tipText;

        [SerializeField]
        private AnimationCurve curve;

        public Action onComplete;

        public void SetText(string text)
        {
            tipText.text = text;
        }

        public void SetTipActive(bool active)
        {
            gameObject.SetActive(active);
        }

        public void ShowTip(float time)
        {
            SetTipActive(true);

            var seq = DOTween.Sequence()
                .SetAutoKill(true)
                .OnComplete(() =>
                {
                    SetTipActive(false);
                    this.gameObject.transform.localScale = new Vector3(1, 1, 1);
                    onComplete?.Invoke();
                });

            // Drives a value from the current x scale to 1.2 over time seconds and sets the scale
            // to curve.Evaluate of that value. Starting from 1, the scale runs from curve(1) to
            // curve(1.2).
            var tweenVal = DOTween.To(() => transform.localScale.x,
                                      s => transform.localScale = Vector3.one * curve.Evaluate(s), 1.2f, time);
            seq.Append(tweenVal);

            seq.Play();
        }
    }
}
