/*
 * Widget base that holds a title Text, written by SetTextTitle.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgBase : UIWidget
    {
        [SerializeField]
        private Text textTitle;

        public void SetTextTitle(string name)
        {
            textTitle.text = name;
        }
    }

}
