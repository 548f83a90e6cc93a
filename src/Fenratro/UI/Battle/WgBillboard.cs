/*
 * Shows one floating battle text above a target. SetData sets the target and text, sizes the label
 * to the text, and then tweens a value from 0 to 1 over duration. Each step moves the label to the
 * target's screen point plus a curve-driven rise, and sets scale and alpha from curves. The object
 * destroys itself when the tween completes, so each instance plays once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// 戰鬥傷害訊息
    /// </summary>
    public class WgBillboard : UIWidget
    {
        [DisplayName("持續時間")]
        [SerializeField]
        private float duration = 1;

        [DisplayName("文字顏色")]
        [SerializeField]
        private Color textColor = Color.white;

        [DisplayName("前置圖片")]
        [SerializeField]
        private Image imagePrefix;

        [DisplayName("顯示文字")]
        [SerializeField]
        private Text textMessage;

        [Space]
        [SerializeField]
        [DisplayName("縮放倍率")]
        private float scaleValue = 1;

        [DisplayName("縮放曲線")]
        [SerializeField]
        private AnimationCurve scaleCurve;

        [Space]
        [SerializeField]
        [DisplayName("向上移動距離")]
        private float verticalDistance;

        [DisplayName("垂直移動曲線")]
        [SerializeField]
        private AnimationCurve verticalCurve;

        /// <summary>
        /// Added to the target's world position before projection, raising the anchor by
        /// GameConfig.NpcCapsuleHeight by default.
        /// </summary>
        [DisplayName("3D 高度補正")]
        [SerializeField]
        private Vector3 correction = new Vector3(0,GameConfig.NpcCapsuleHeight,0);

        [Space]
        [DisplayName("透明度曲線")]
        [SerializeField]
        private AnimationCurve alphaCurve;

        [DisplayName("目標")]
        [SerializeField]
        private Transform target;
        private Camera camera;

        protected override void Awake()
        {
            // Caches the main camera that SetPosition uses to project on every tween step.
            camera = Camera.main;
        }

        internal void SetData(Transform t, string value)
        {
            target = t;
            textMessage.text = value;
            // The width is 32 px per character and the height is unchanged. For example, "1000000"
            // has 7 characters and gets a width of 224.
            textMessage.rectTransform.sizeDelta = new Vector2(textMessage.text.Length * 32,
                                                                  textMessage.rectTransform.sizeDelta.y);
            // All three curves are evaluated on the same normalized time from 0 to 1, so they
            // should be authored over that range.
            DG.Tweening.DOTween.To(() => 0, n =>
                               {
                                   SetPosition(n);
                                   SetScale(n);
                                   SetColor(n);
                               }, 1, duration)
                               .OnComplete(() => Destroy(gameObject))
                               .OnStart(() => gameObject.SetActive(true))
                               .Play();
        }

        private void SetPosition(float value)
        {
            // Screen position plus a rise of curve × verticalDistance. For example, a curve value
            // of 0.5 with a distance of 100 lifts the text by 50.
            transform.position = camera.WorldToScreenPoint(target.position + correction) +
                                 Vector3.up * verticalCurve.Evaluate(value) * verticalDistance;
        }

        private void SetScale(float value)
        {
            // The scale comes from scaleCurve alone.
            transform.localScale = Vector3.one * scaleCurve.Evaluate(value);
        }

        private void SetColor(float value)
        {
            // Text and prefix image share one alpha while each keeps its own RGB.
            float alpha = alphaCurve.Evaluate(value);
            Color color = textMessage.color;
            color.a = alpha;
            textMessage.color = color;

            color = imagePrefix.color;
            color.a = alpha;
            imagePrefix.color = color;
        }
    }
}
