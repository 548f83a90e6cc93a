/*
 * Adds no members, so it behaves exactly as its UIBlock base.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgNicknameList : UIBlock
    {
    }
}
