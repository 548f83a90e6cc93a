/*
 * Material button whose icon shows the sprite in white, or becomes fully transparent when the
 * sprite is null.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgMaterial : WgButton
    {
        [SerializeField]
        protected Image icon;

        public void SetImage(Sprite sprite)
        {
            icon.overrideSprite = sprite;
            icon.color = sprite != null ? Color.white : Color.clear;
        }
    }
}
