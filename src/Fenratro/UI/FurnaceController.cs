/*
 * Tab controller whose tabs are UIReforge and UISmelt, in that order.
 */
using System;

namespace Fenratro.UI
{
    public class FurnaceController : UIBaseTabController
    {
        protected override Type[] type => new Type[] { typeof(UIReforge), typeof(UISmelt) };
    }
}
