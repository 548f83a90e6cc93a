using UnityEngine;

namespace Fenratro.Components
{
	public class PreloadConsole : MonoBehaviour
	{
	}
}
