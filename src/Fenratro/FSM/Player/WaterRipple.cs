using UnityEngine;

namespace Fenratro.FSM.Player
{
	/// <summary>
	/// 主角身上的水波效果, 著地時才產生
	/// </summary>
	public class WaterRipple : MonoBehaviour
	{
		public bool isGround;
	}
}
