/*
 * Holds the navigation settings for one selectable object: a mode, explicit neighbours in four
 * directions, and a link back to its owning selectable. defaultNavigation builds a new instance
 * set to Automatic on every read.
 */
using System;
using UnityEngine;

namespace Fenratro.GameInput
{
    //可選按鈕萬字訣
    [Serializable]
    public class InputNavigation : MonoBehaviour
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            /// <summary>
            /// Automatic is 3, the bitwise union of Horizontal (1) and Vertical (2), so a flag test
            /// for either direction is true in this mode.
            /// </summary>
            Automatic = 3,
            Explicit = 4,
        }

        /// <summary>
        /// FormerlySerializedAs keeps values that were saved under the older field names, such as
        /// "mode", when the object is loaded.
        /// </summary>
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("mode")]
        public Mode m_Mode;

        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("selectOnUp")]
        public InputNavigation m_SelectOnUp;

        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("selectOnDown")]
        public InputNavigation m_SelectOnDown;

        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("selectOnLeft")]
        public InputNavigation m_SelectOnLeft;

        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("selectOnRight")]
        public InputNavigation m_SelectOnRight;

        public UIInputSelectable m_ParentInputSelectable;

        public static InputNavigation defaultNavigation
        {
            get
            {
                return new InputNavigation() { m_Mode = Mode.Automatic };
            }
        }
    }
}
