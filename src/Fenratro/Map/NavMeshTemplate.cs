using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Features;

namespace Fenratro.Map
{
	/// <summary>
	/// 導航網格區塊實體: args[0]=NavMeshCreateEventArgs
	/// 進入 64 公尺載入區塊, 離開 96 公尺釋放
	/// </summary>
	[ArtemisEntityTemplate("NavMeshTemplate")]
	public class NavMeshTemplate : IEntityTemplate
	{
		public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
		{
			var param = args[0] as NavMeshCreateEventArgs;
			entity.AddComponent(new PositionComponent { Position = param.Position });
			entity.AddComponent(new CullingComponent());
			entity.AddComponent(new NavMeshComponent(param.NavMeshManager,
				CullingManager.GetValueByLevel(CullingLevel.SceneLoad64),
				CullingManager.GetValueByLevel(CullingLevel.SceneLoad96)));
			return entity;
		}
	}
}
