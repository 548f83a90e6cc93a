// Stand-in for NGSS, Next-Gen Soft-Shadows (NGSS_ContactShadows, global namespace): the screen-space shadow component, switched on and off; nothing is rendered here.
using UnityEngine;

public class NGSS_ContactShadows : MonoBehaviour
{
}
