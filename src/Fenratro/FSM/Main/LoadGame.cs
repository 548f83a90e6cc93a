/*
 * Pass-through state that sends FINISHED to its state machine as soon as it is enabled, with no
 * disable or destroy work.
 */
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features;
using Ninject;
using UnityEngine;

namespace Fenratro.FSM.Main
{
	/// <summary>
	/// 游戏加载菜单
	/// </summary>
	public class LoadGame : MainState
	{
		#region Monobehaviours
		protected override void OnEnable()
        {
            SendEvent("FINISHED");
        }
        protected override void OnDisable()
        {
        }
        private void OnDestroy()
        {
        }
		#endregion
	}
}
