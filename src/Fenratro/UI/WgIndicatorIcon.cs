/*
 * A compass marker holding its target type, id, name, world location and sprite, plus a Distance
 * value set from outside. Ini only stores the data, and Start copies the name and sprite into the
 * UI, so Ini has to come before the first frame. Each LateUpdate fades the marker by its
 * horizontal offset from the parent's origin and refreshes the distance label.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgIndicatorIcon : MonoBehaviour
    {
        public TargetType targetType;
        public string iconId;
        public string iconName;
        /// <summary>
        /// UICompass.UpdateIcon writes this field; this class itself does not read it.
        /// </summary>
        public Vector3 location;

        public Sprite iconSprite;

        public int Distance { get; set; }

        [SerializeField, DisplayName("圖片")]
        Image image = null;

        [SerializeField, DisplayName("名稱文字")]
        Text nameText = null;

        [SerializeField, DisplayName("距離文字")]
        Text distanceText = null;

        public void Ini(TargetType type, string id, string name, Vector3 location, Sprite sprite)
        {
            targetType = type;
            iconId = id;
            iconName = name;
            this.location = location;
            iconSprite = sprite;
        }

        void Start()
        {
            nameText.text = iconName;
            image.sprite = iconSprite;
        }

        public void SetIconActive(bool active) => gameObject.SetActive(active);
        public void SetNameActive(bool active) => nameText.gameObject.SetActive(active);
        public void SetDistanceActive(bool active) => distanceText.gameObject.SetActive(active);
        public void SetImageActive(bool active) => image.gameObject.SetActive(active);
        public void SetFontSize(int size)
        {
            nameText.fontSize = size;
            distanceText.fontSize = size;
        }

        void SetTransparency(byte alpha)
        {
            // The image is tinted white with the given alpha, while the texts keep their colours
            // and change only opacity, so an alpha of 128 gives about 0.5.
            image.color = new Color32(255, 255, 255, alpha);
            nameText.color = new Color(nameText.color.r, nameText.color.g, nameText.color.b, alpha / 255f);
            distanceText.color = new Color(distanceText.color.r, distanceText.color.g, distanceText.color.b, alpha / 255f);
        }

        void LateUpdate()
        {
            // Alpha falls by 0.57 per unit of horizontal offset: 255 at 0, 141 at 200, and 0 from
            // about 447 outward.
            var offset = Mathf.Abs(transform.localPosition.x);
            var alphaValue = System.Convert.ToByte(Mathf.Clamp(255 - offset * 0.57f, 0, 255));
            SetTransparency(alphaValue);
            distanceText.text = Distance.ToString();
        }
    } 
}
