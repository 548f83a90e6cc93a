using UnityEngine;

namespace Fenratro.Battle
{
	/// <summary>
	/// 移動路徑的虛線與終點標記
	/// </summary>
	public class DottedLine : MonoBehaviour
	{
		[SerializeField]
		private LineRenderer lineRenderer;

		[SerializeField]
		private Transform destination;

		public Vector3[] line
		{
			set
			{
				if (!lineRenderer)
				{
					lineRenderer = GetComponent<LineRenderer>();
				}
				if (lineRenderer)
				{
					lineRenderer.positionCount = value.Length;
					for (int i = 0; i < value.Length; i++)
					{
						lineRenderer.SetPosition(i, value[i]);
					}
				}
				if (destination && value.Length > 0)
				{
					destination.position = value[value.Length - 1];
				}
			}
		}

		public void SetDestinationSize(float size)
		{
			if (destination)
			{
				destination.localScale = new Vector3(size, destination.localScale.y, size);
			}
		}
	}
}
