/*
 * Camera settings panel for rotation speed, horizontal and vertical reaction, and whether the
 * camera follows the cursor. Awake caches the camera's input source, and Start calls Initial,
 * which loads GameSetting into temp fields and widgets and wires each widget to update only its
 * temp field. Apply writes the temps to GameSetting, applies the follow-cursor mode to the input
 * source and saves. Refresh reloads the saved values and reapplies the follow mode. Speed is
 * stored as a fraction but shown on the slider as a percentage.
 */
using UnityEngine;
using UnityEngine.UI;
using com.ootii.Input;

namespace Fenratro.UI
{
    public class WgCameraController : WgSettingPanel
    {
        /// <summary>
        /// Every label key is this prefix plus a suffix, for example "UICameraSettingSpeed".
        /// </summary>
        private const string StringTablePrefix = "UICameraSetting";

        [SerializeField]
        private Text title;

        [SerializeField]
        private WgInputSlider slider_CameraSpeed;

        [SerializeField]
        private Text txt_HorizontalReaction;
        [SerializeField]
        private Text txt_VerticalReaction;
        [SerializeField]
        private WgToggle tHorizontalReaction;
        [SerializeField]
        private WgToggle tVerticalReaction;

        [SerializeField]
        private Text txtFollowCursor;
        [SerializeField]
        private WgToggle tFollowCursor;

        /// <summary>
        /// Null when the camera's input source is not a UnityInputSource, because the as cast
        /// yields null; SetCameraFollow then logs an error.
        /// </summary>
        private UnityInputSource inputSource;

        private float tempSpeed;
        private bool tempHorizontal;
        private bool tempVertical;
        private bool tempFollowCursor;

        public StringTableController StringTable { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // Cached in Awake so it is ready before Start, Apply or Refresh need it.
            inputSource = Game.CameraController.InputSource as UnityInputSource;
        }

        protected override void Start()
        {
            base.Start();

            Initial();
        }

        /// <summary>
        /// The temp fields are loaded first so each widget below starts out showing the saved
        /// value.
        /// </summary>
        private void Initial()
        {
            tempSpeed = GameSetting.CameraSpeed;
            tempHorizontal = GameSetting.HorizontalReaction;
            tempVertical = GameSetting.VerticalReaction;
            tempFollowCursor = GameSetting.CameraFollowCursor;

            // 視角設定
            title.text = StringTable[StringTablePrefix];
            slider_CameraSpeed.SetTitle(StringTable[StringTablePrefix + "Speed"]);
            // Fraction to percentage: a stored speed of 0.75 shows as 75.
            slider_CameraSpeed.Value = tempSpeed * 100;
            slider_CameraSpeed.onValueChanged += (v) =>
            {
                // Percentage back to fraction: a slider value of 75 becomes 0.75f.
                tempSpeed = v * 0.01f;
            };

            // 鏡頭反應
            txt_HorizontalReaction.text = StringTable[StringTablePrefix + "Horizontal"];
            tHorizontalReaction.IsOn = tempHorizontal;
            tHorizontalReaction.onValueChanged += (v) =>
            {
                tempHorizontal = v;
            };

            txt_VerticalReaction.text = StringTable[StringTablePrefix + "Vertical"];
            tVerticalReaction.IsOn = tempVertical;
            tVerticalReaction.onValueChanged += (v) =>
            {
                tempVertical = v;
            };

            // 鏡頭跟隨游標
            txtFollowCursor.text = StringTable[StringTablePrefix + "FollowCursor"];
            tFollowCursor.IsOn = tempFollowCursor;
            tFollowCursor.onValueChanged += (v) =>
            {
                tempFollowCursor = v;
            };
        }

        protected override void OnDestroy()
        {
            slider_CameraSpeed.onValueChanged -= (v) =>
            {
                tempSpeed = v * 0.01f;
            };
            tHorizontalReaction.onValueChanged -= (v) =>
            {
                tempHorizontal = v;
            };
            tVerticalReaction.onValueChanged -= (v) =>
            {
                tempVertical = v;
            };
            tFollowCursor.onValueChanged -= (v) =>
            {
                tempFollowCursor = v;
            };
            base.OnDestroy();
        }

        /// <summary>
        /// SetCameraFollow reads tempFollowCursor rather than GameSetting, and the order here keeps
        /// the two equal before the file is saved.
        /// </summary>
        public override void Apply()
        {
            GameSetting.CameraSpeed = tempSpeed;
            GameSetting.HorizontalReaction = tempHorizontal;
            GameSetting.VerticalReaction = tempVertical;
            GameSetting.CameraFollowCursor = tempFollowCursor;
            SetCameraFollow();
            GameSetting.SaveToFile();
        }

        /// <summary>
        /// Reverts unapplied edits in both the widgets and the input source, because the follow
        /// mode is reapplied from the saved value.
        /// </summary>
        public override void Refresh()
        {
            tempSpeed = GameSetting.CameraSpeed;
            tempHorizontal = GameSetting.HorizontalReaction;
            tempVertical = GameSetting.VerticalReaction;
            tempFollowCursor = GameSetting.CameraFollowCursor;

            slider_CameraSpeed.Value = tempSpeed * 100;
            tHorizontalReaction.IsOn = tempHorizontal;
            tVerticalReaction.IsOn = tempVertical;
            tFollowCursor.IsOn = tempFollowCursor;
            SetCameraFollow();
        }

        /// <summary>
        /// Turns the follow-cursor flag into a ViewActivator value on the cached input source, 0
        /// when following and 2 when not.
        /// </summary>
        private void SetCameraFollow()
        {
            if (inputSource)
            {
                // Example: tempFollowCursor true sets ViewActivator to 0, and false sets it to 2.
                inputSource.ViewActivator = tempFollowCursor ? 0 : 2;
            }
            else
            {
                Logger.LogError("找不到Camera的InputSource");
            }
            // The cursor is made visible in every case, including when the input source is
            // missing.
            Cursor.visible = true;
        }
    }
}
