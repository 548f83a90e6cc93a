/*
 * A base settings block that exposes the global settings, provides Refresh and Apply hooks that do
 * nothing here, and returns the WgInputSlider on the currently selected input element.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.GameInput;

namespace Fenratro.UI
{
    public class WgSettingPanel : UIBlock
    {
        public SystemSetting GameSetting
        {
            get
            {
                return Game.Setting;
            }
        }

        public virtual void Refresh() { }

        public virtual void Apply() { }

        public virtual WgInputSlider CurrentSlider
        {
            get
            {
                // Returns null when nothing is selected or when the selected object has no
                // WgInputSlider.
                if (InputSelectable.Current == null)
                    return null;
                return InputSelectable.Current.GetComponent<WgInputSlider>();
            }
        }
    }
}
