/*
 * List cell for a learnable skill entry. SetCellView unpacks an object array into a dimming
 * overlay, a label, the background and icon sprites, and optional status markers, while the arrow
 * image follows the selection state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    public class WgLearnNode : UIScrollCellBase
    {
        [SerializeField] private Image backGround = null;

        [SerializeField] private Text isLearningText = null;

        [SerializeField] private Text isWorkingText = null;

        [SerializeField] private Image isExpertImage = null;

        [SerializeField] private Image arrow = null;

        [SerializeField] private GameObject black = null;

        [SerializeField] private Image icon = null;

        [SerializeField] private Image yinAndYangImage = null;

        public System.Func<string, string> getString = null;

        protected override void Awake()
        {
            base.Awake();
            SelectEvent.AddListener(() => arrow.gameObject.SetActive(true));
            DeselectEvent.AddListener(() => arrow.gameObject.SetActive(false));
        }

        /// <summary>
        /// arr needs at least four entries: [0] overlay flag, [1] label text, [2] background sprite
        /// and [3] icon sprite, each applied only when it has the right type. After await 0, the
        /// optional entries are applied: [4] learning flag, [5] working flag, [6] expert flag and
        /// [7] yin-yang colour. Each applies only if the array reaches that index and the target
        /// component exists, so shorter arrays leave those markers as they were.
        /// </summary>
        public override async void SetCellView(object param)
        {
            if (param is object[] arr)
            {
                if (arr[0] is bool b)
                {
                    black.gameObject.SetActive(b);
                }

                if ((arr[1] as string) != null)
                {
                    text.text = arr[1] as string;
                }

                if (arr[2] is Sprite sprite_0)
                {
                    backGround.overrideSprite = sprite_0;
                }

                if (arr[3] is Sprite sprite_1)
                {
                    icon.overrideSprite = sprite_1;
                }

                await 0;

                if (arr.Length >= 5 && arr[4] is bool value_0 && isLearningText)
                {
                    isLearningText.gameObject.SetActive(value_0);
                }

                if (arr.Length >= 6 && arr[5] is bool value_1 && isWorkingText)
                {
                    isWorkingText.gameObject.SetActive(value_1);
                }

                if (arr.Length >= 7 && arr[6] is bool value_2 && (bool)isExpertImage)
                {
                    isExpertImage.gameObject.SetActive(value_2);
                }

                if (arr.Length >= 8 && arr[7] is Color color_0 && yinAndYangImage)
                {
                    yinAndYangImage.color = color_0;
                }
            }
        }

        /// <summary>
        /// Sets only the label text; its visibility follows SetCellView's [4] flag.
        /// </summary>
        public void SetLearningText(string t)
        {
            isLearningText.text = t;
        }

        public void SetWorkingText(string t)
        {
            isWorkingText.text = t;
        }
    }
}
