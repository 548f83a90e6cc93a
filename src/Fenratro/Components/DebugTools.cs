using UnityEngine;

namespace Fenratro.Components
{
	public class DebugTools : MonoBehaviour
	{
	}
}
