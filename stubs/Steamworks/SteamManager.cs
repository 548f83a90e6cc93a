// Stand-in for Steamworks.NET's SteamManager script: Steam never initialises here, whatever any setting says.
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	public static bool Initialized { get { return false; } }

	// The game's own flag on that script; it is set only by a check that never runs here.
	public static bool HelloWorld { get { return false; } }
}
