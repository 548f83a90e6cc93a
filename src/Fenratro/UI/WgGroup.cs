/*
 * A group header with a random button and a hide toggle. SetAction clears each control's listeners
 * before adding the new ones, so repeated calls leave only the latest callbacks bound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Fenratro.UI
{
    public class WgGroup : WgBase
    {
        [SerializeField]
        private Button random;
        [SerializeField]
        private Toggle toggleHide;

        public void SetAction(UnityAction onClick, UnityAction<bool> ToggleHideOnVauleChange)
        {
            toggleHide.onValueChanged.RemoveAllListeners();
            toggleHide.onValueChanged.AddListener(ToggleHideOnVauleChange);

            random.onClick.RemoveAllListeners();
            random.onClick.AddListener(onClick);
        }
    }

}
