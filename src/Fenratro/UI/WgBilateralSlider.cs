/*
 * A slider widget with a second title Text, set by SetTextTitle_2, beside the inherited title.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgBilateralSlider : WgSlider
    {
        [SerializeField]
        private Text textTitle_2;
        
        public void SetTextTitle_2(string name)
        {
            textTitle_2.text = name;
        }
    }
}
