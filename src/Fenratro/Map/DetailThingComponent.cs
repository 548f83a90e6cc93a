using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility.Pool;
using UnityEngine;

namespace Fenratro.Map
{
	/// <summary>
	/// 場景細節物件: 玩家進入讀取範圍時從物件池放到場景, 離開時收回
	/// </summary>
	public class DetailThingComponent : CullingEventComponent
	{
		private readonly SceneDetailThing item;
		private GameObject obj;
		private bool inRange;

		public DetailThingComponent(SceneDetailThing item, float distance) : base(distance, distance)
		{
			this.item = item;
		}

		protected override void OnCullingEnter()
		{
			inRange = true;
			ObjectPoolManager.Instance.GetObjectFromPoolAsync(item.Name, go =>
			{
				if (go == null)
				{
					return;
				}
				if (!inRange || obj != null)
				{
					ObjectPoolManager.Instance.ReturnObjectToPool(go);
					return;
				}
				obj = go;
				obj.transform.position = item.Position;
				obj.transform.eulerAngles = item.Rotation;
				obj.transform.localScale = item.Scale;
			});
		}

		protected override void OnCullingLeave()
		{
			inRange = false;
			ObjectPoolManager.Instance.ReturnObjectToPool(obj);
			obj = null;
		}
	}
}
