// Stand-in for Decalicious (ThreeEyedGames): decals keep their material, the renderer keeps the objects it leaves out; nothing is drawn here.
using System.Collections.Generic;
using UnityEngine;

namespace ThreeEyedGames
{
	public class Decal : MonoBehaviour
	{
		public Material Material;
	}

	public class DecaliciousRenderer : MonoBehaviour
	{
		readonly HashSet<GameObject> excluded = new HashSet<GameObject>();

		public void AddExcludedObject(GameObject go) { excluded.Add(go); }

		public void RemoveExcludeObject(GameObject go) { excluded.Remove(go); }

		public void ClearExcludeObject() { excluded.Clear(); }
	}
}
