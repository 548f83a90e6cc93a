// Stand-in for Beautify (BeautifyEffect): the camera effect component, switched on and off; nothing is rendered here.
using UnityEngine;

namespace BeautifyEffect
{
	public class Beautify : MonoBehaviour
	{
	}
}
