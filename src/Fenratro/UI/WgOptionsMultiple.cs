/*
 * An options widget with add and remove buttons. SetMultipleAction appends the given callbacks
 * without clearing earlier ones, and the inherited dropdown behavior is unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Fenratro.UI
{
    public class WgOptionsMultiple : WgOptions
    {
        [SerializeField]
        private Button buttonAdd;
        [SerializeField]
        private Button buttonRemove;

        public void SetMultipleAction(UnityAction addOnClick, UnityAction removeOnClick)
        {
            buttonAdd.onClick.AddListener(addOnClick);
            buttonRemove.onClick.AddListener(removeOnClick);
        }

    }
}
