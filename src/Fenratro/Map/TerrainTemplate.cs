using System.Linq;
using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Features;

namespace Fenratro.Map
{
	/// <summary>
	/// 地形場景實體: args[0]=SceneItem, args[1]=FenratroSceneManager
	/// 載入距離依場景名稱分組 (GameConfig.SceneLoad64/96/128/256), 其他為地形本體
	/// </summary>
	[ArtemisEntityTemplate("TerrainTemplate")]
	public class TerrainTemplate : IEntityTemplate
	{
		public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
		{
			SceneItem item = args[0] as SceneItem;
			FenratroSceneManager manager = args[1] as FenratroSceneManager;

			var level = CullingLevel.SceneLoad512;
			var loadType = TerrainComponent.LoadType.far;
			var groups = new[]
			{
				(GameConfig.SceneLoad64, CullingLevel.SceneLoad64),
				(GameConfig.SceneLoad96, CullingLevel.SceneLoad96),
				(GameConfig.SceneLoad128, CullingLevel.SceneLoad128),
				(GameConfig.SceneLoad256, CullingLevel.SceneLoad256),
			};
			foreach (var (names, groupLevel) in groups)
			{
				if (names.Any(name => item.Id.Contains(name)))
				{
					level = groupLevel;
					loadType = TerrainComponent.LoadType.near;
					break;
				}
			}
			float distance = CullingManager.GetValueByLevel(level);

			entity.AddComponent(new PositionComponent { Position = item.Position });
			entity.AddComponent(new CullingComponent());
			entity.AddComponent(new TerrainComponent(item.Id, loadType, manager, distance, distance));
			return entity;
		}
	}
}
