using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Features;

namespace Fenratro.Map
{
	/// <summary>
	/// 場景細節物件實體: args[0]=SceneDetailThing, 在它的讀取範圍內放出物件
	/// </summary>
	[ArtemisEntityTemplate("DetailThingTemplate")]
	public class DetailThingTemplate : IEntityTemplate
	{
		public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
		{
			var item = args[0] as SceneDetailThing;
			entity.AddComponent(new PositionComponent { Position = item.Position });
			entity.AddComponent(new CullingComponent());
			entity.AddComponent(new DetailThingComponent(item, CullingManager.GetValueByLevel(item.LoadType)));
			return entity;
		}
	}
}
