// Stand-in for Highlighting System (HighlightingSystem): the camera's highlighting renderer component; nothing is drawn here.
using UnityEngine;

namespace HighlightingSystem
{
	public class HighlightingRenderer : MonoBehaviour
	{
	}
}
