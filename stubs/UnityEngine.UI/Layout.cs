// Stand-in for Unity (UnityEngine.UI): the layout groups; layout is rendering work, so they only keep their state.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour
	{
		public abstract void SetLayoutHorizontal();
	}

	public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
	{
		public override void SetLayoutHorizontal()
		{
		}
	}

	public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
	{
	}

	public class GridLayoutGroup : LayoutGroup
	{
		public override void SetLayoutHorizontal()
		{
		}
	}
}
