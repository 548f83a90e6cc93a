using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 放在ScrollRect旁, 捲動使指定的元件在可視範圍內
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class UIScrollRect : MonoBehaviour
	{
		public void SlideToViewport(RectTransform target)
		{
			var scrollRect = GetComponent<ScrollRect>();
			var viewport = scrollRect.viewport != null ? scrollRect.viewport : (RectTransform)scrollRect.transform;
			var content = scrollRect.content;
			if (content == null || target == null)
			{
				return;
			}
			var view = viewport.rect;
			var targetPosition = viewport.InverseTransformPoint(target.position);
			var offset = Vector3.zero;
			var rect = target.rect;
			if (targetPosition.y + rect.yMax > view.yMax)
			{
				offset.y = view.yMax - (targetPosition.y + rect.yMax);
			}
			else if (targetPosition.y + rect.yMin < view.yMin)
			{
				offset.y = view.yMin - (targetPosition.y + rect.yMin);
			}
			if (targetPosition.x + rect.xMin < view.xMin)
			{
				offset.x = view.xMin - (targetPosition.x + rect.xMin);
			}
			else if (targetPosition.x + rect.xMax > view.xMax)
			{
				offset.x = view.xMax - (targetPosition.x + rect.xMax);
			}
			content.localPosition += offset;
		}
	}
}
