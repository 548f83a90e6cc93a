using UnityEngine;

namespace Fenratro.Utility.Pool
{
	/// <summary>標記由 ObjectPoolManager 產生的物件，記下來源路徑</summary>
	public class PooledObject : MonoBehaviour
	{
		public string Path;
	}
}
