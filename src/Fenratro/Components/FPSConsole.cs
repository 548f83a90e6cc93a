using UnityEngine;

namespace Fenratro.Components
{
	public class FPSConsole : MonoBehaviour
	{
	}
}
