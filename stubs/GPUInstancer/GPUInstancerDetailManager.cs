// Stand-in for GPU Instancer (GPUInstancer): the detail manager component, switched on and off; nothing is drawn here.
using UnityEngine;

namespace GPUInstancer
{
	public class GPUInstancerDetailManager : MonoBehaviour
	{
	}
}
