// Stand-in for TinyRocketGames Perspective (TinyRocketGames.Perspective.VisibilityShader): the camera-side and object-side components; nothing is rendered here.
using UnityEngine;

namespace TinyRocketGames.Perspective.VisibilityShader
{
	public class PerspectiveController : MonoBehaviour
	{
	}

	public class PerspectiveObject : MonoBehaviour
	{
	}
}
