/*
 * Keeps a texture path and a position-keyed set of grid Image children, fills those images with
 * sprites loaded from Resources, and fades the whole grid in and out through its CanvasGroup. Show
 * and Hide act only when the grid is on the opposite side, and each kills any running tween first.
 * Start must run before a fade, because it caches the CanvasGroup that both fades use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Fenratro.UI
{
    /// <summary>
    /// record texture and grid images
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    [RequireComponent(typeof(GridLayoutGroup))]
    class WgMapGrid : MonoBehaviour
    {
        [HideInInspector]
        public Texture2D texture;
        [HideInInspector]
        public string texturePath;
        [HideInInspector]
        public Dictionary<Vector2, Image> gridImages = new Dictionary<Vector2, Image>();
        float fadeTime = 1;
        GridLayoutGroup _gridLayoutGroup;
        CanvasGroup _canvasGroup;
        MapGridState state;
        Tweener tweener;

        void Start()
        {
            _gridLayoutGroup = GetComponent<GridLayoutGroup>();
            _canvasGroup = GetComponent<CanvasGroup>();
        }
        public void ClearGrid()
        {
            foreach (Transform item in transform.GetComponentsInChildren<Transform>())
            {
                // GetComponentsInChildren includes this object's own Transform, so the root is
                // skipped and only descendants are destroyed.
                if (item.transform != this.transform)
                {
                    // Passing true also allows asset destruction, and DestroyImmediate works
                    // outside play mode.
                    Object.DestroyImmediate(item.gameObject, true);
                }
            }
            if (gridImages == null) return;
            if (gridImages.Count > 0)
                gridImages.Clear();
        }

        [ContextMenu("PreviewSprites")]
        public void PreviewSprites()
        {
            if (gridImages == null) return;
            Sprite[] sprites = Resources.LoadAll<Sprite>(texturePath);
            if (sprites != null)
            {
                if (gridImages.Count > 0)
                {
                    int index = 0;
                    // Sprites are matched by index to the dictionary's enumeration order; with 10
                    // images and 8 sprites, the last two images enumerated keep their previous
                    // sprite.
                    foreach (var image in gridImages.Values)
                    {
                        if (index < sprites.Length)
                        {
                            image.enabled = true;
                            image.sprite = sprites[index];
                        }

                        index++;
                    }
                }
            }
        }

        #region Filter fade

        public void Show()
        {
            if (state == MapGridState.Hide || state == MapGridState.Hiding)
            {
                state = MapGridState.Showing;

                if (tweener != null)
                    tweener.Kill();

                // The object is reactivated before the fade starts, because a finished Hide leaves
                // it inactive.
                gameObject.SetActive(true);
                tweener = _canvasGroup.DOFade(1, fadeTime).OnComplete(() =>
                {
                    // Killing a tween skips this callback, so an interrupted fade never overwrites
                    // the newer state.
                    SetActive(true);
                });
            }
        }

        public void Hide()
        {
            if (state == MapGridState.Show || state == MapGridState.Showing)
            {
                state = MapGridState.Hiding;

                if (tweener != null)
                    tweener.Kill();

                tweener = _canvasGroup.DOFade(0, fadeTime).OnComplete(() =>
                {
                    SetActive(false);
                });
            }
        }

        void SetActive(bool value)
        {
            if (value)
            {
                state = MapGridState.Show;
            }
            else
            {
                state = MapGridState.Hide;
                // The object is deactivated only after a fade out completes, so it stays visible
                // while it fades.
                gameObject.SetActive(value);
            }
        }
        #endregion
    }
}
