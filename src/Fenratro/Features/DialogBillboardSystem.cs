using Artemis;
using Artemis.Attributes;
using Artemis.System;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 對話框顯示時間到了就移除
	/// </summary>
	[ArtemisEntitySystem]
	public class DialogBillboardSystem : EntityComponentProcessingSystem<DialogBillBoardComponent>
	{
		public override void Process(Entity entity, DialogBillBoardComponent component)
		{
			if (component != null && component.Pass(Time.deltaTime))
			{
				entity.RemoveComponent<DialogBillBoardComponent>();
			}
		}
	}
}
