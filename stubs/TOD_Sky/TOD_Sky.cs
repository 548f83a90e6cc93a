// Stand-in for Time of Day (TOD_Sky, global namespace): the sky dome keeps its cycle as set; it simulates nothing.
using UnityEngine;

public class TOD_CycleParameters
{
	public float Hour = 12f;
}

public class TOD_Sky : MonoBehaviour
{
	public TOD_CycleParameters Cycle = new TOD_CycleParameters();
}
