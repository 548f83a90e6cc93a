/*
 * Shared base for the save and load screens. It finds the scroll content that cells go under,
 * shows the running mod, and registers the form's UIInputSelectable as input state 1. When a cell
 * is selected, OnSeletedFileCell scrolls it into view and ShowInfo replaces the preview. ShowInfo
 * destroys the previous screenshot texture, decodes the Base64 screenshot into a new texture and
 * fades it in by tweening the material's _Threshold. Show pauses the time system and pushes the
 * form onto the input stack, and Close pops it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;
using Ninject;

using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Mod;
using Fenratro.Controller;
using Fenratro.GameInput;
using Fenratro.Utility;

namespace Fenratro.UI
{
    [RequireComponent(typeof(UIInputSelectable))]
    public abstract class UISaveLoad : UIForm
    {
        [SerializeField]
        protected Text titleText;
        [SerializeField]
        protected Text modText;
        [SerializeField]
        protected Text saveFileMod;
        [SerializeField]
        protected WgSaveLoadFile filePrefab;
        [SerializeField]
        protected UIScrollRect filesScrollRect;
        [SerializeField]
        private float maskFadeTime = 1f;
        /// <summary>
        /// Content transform of filesScrollRect, set in Awake; subclasses instantiate file cells
        /// under it.
        /// </summary>
        protected Transform filesParent;
        [SerializeField]
        protected WgQuestSimple questSimple;
        [SerializeField]
        protected Image screenshot;

        /// <summary>
        /// Shader property id for "_Threshold", resolved in Start and used by every read and write
        /// of the screenshot material.
        /// </summary>
        private int threshold;
        private Tweener tweener;

        protected UIInputSelectable inputSelectable;

        #region Injections
        [Inject]
        public IDataProvider Data { protected get; set; }

        [Inject]
        public IModManager Mod { protected get; set; }

        [Inject]
        public ITimeSystem Time { protected get; set; }

        [Inject]
        public InputManager Input { protected get; set; }
        #endregion

        /// <summary>
        /// Cell that subclasses record as the first entry while they create cells.
        /// </summary>
        protected WgSaveLoadFile first;

        protected override void Awake()
        {
            // Cached in Awake, so both are set by the time subclass Start methods create cells and
            // reset navigation.
            inputSelectable = GetComponent<UIInputSelectable>();
            filesParent = filesScrollRect.GetComponent<ScrollRect>().content;
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            ShowMod();
            threshold = Shader.PropertyToID("_Threshold");
            screenshot.material.SetFloat(threshold, 0);

            SetInput(1, inputSelectable);
            EnterState(1);
        }

        public override void Show()
        {
            Time.Enabled = false;
            Input.Push(this);
            base.Show();
        }

        public override void Close()
        {
            Input.Pop(this);
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Cancel closes the form and still passes the key on to the base handler.
            if (e.Key == Key.Cancel)
            {
                Close();
            }
            base.OnKeyDown(e);
        }

        protected void OnSeletedFileCell(ISimpleSaveData gameData, RectTransform rectTransform)
        {
            // With mouse input the cell is not scrolled to; keyboard or pad selection slides it
            // into the viewport.
            if (!(Game.Input.CurrentInput is MouseControl))
            {
                filesScrollRect.SlideToViewport(rectTransform);
            }
            ShowInfo(gameData);
        }

        protected void ShowInfo(ISimpleSaveData gameData)
        {
            // 移除過去的Sprite
            if (screenshot.sprite != null && screenshot.sprite.texture != null)
            {
                // Only the texture is destroyed, which is the one this method created for the
                // previous selection.
                Destroy(screenshot.sprite.texture);
            }
            screenshot.gameObject.SetActive(false);
            questSimple.SetData(null);

            // 場景截圖部分
            if (gameData == null)
            {
                return;
            }
            if (!string.IsNullOrEmpty(gameData.ScreenShot))
            {
                screenshot.gameObject.SetActive(true);
                // LoadImage fills the texture from the decoded bytes. The sprite rect then comes
                // from ScreenShotSize, so a size of 320x180 gives Rect(0,0,320,180) at the Image's
                // pivot.
                var tex = new Texture2D((int)gameData.ScreenShotSize.x, (int)gameData.ScreenShotSize.y, TextureFormat.RGB24, false);
                var bytes = Convert.FromBase64String(gameData.ScreenShot);
                tex.LoadImage(bytes);
                var pivot = screenshot.GetComponent<RectTransform>().pivot;
                var rect = new Rect(0, 0, gameData.ScreenShotSize.x, gameData.ScreenShotSize.y);
                screenshot.sprite = Sprite.Create(tex, rect, pivot);
                StartMaskAnimation();
            }

            // The mod name is shown whether or not the save has a screenshot.
            if (saveFileMod)
            {
                saveFileMod.text = gameData.ModName;
            }
        }

        private void StartMaskAnimation()
        {
            screenshot.material.SetFloat(threshold, 0);
            if (tweener != null)
            {
                // Kill(false) stops a running fade without jumping it to its end. The new fade
                // then goes from 0 up to 0.8 over maskFadeTime seconds.
                tweener.Kill(false);
            }
            tweener = DOTween.To(() => screenshot.material.GetFloat(threshold),
                (n) => screenshot.material.SetFloat(threshold, n), 0.8f, maskFadeTime);
        }

        public void ShowMod()
        {
            if (modText != null)
            {
                var modIndo = "目前模組";
                modIndo = Data.Get<StringTableItem>("CurrentMod")?.StringValue;
                modText.text = modIndo + " : " + Mod.GetCurrentModInfo().Name;
            }
        }
    }
}
