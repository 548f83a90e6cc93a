using Artemis;

namespace Fenratro.Features
{
	/// <summary>
	/// EntityManager 登記的一個實體
	/// </summary>
	public class EntityPack
	{
		public readonly long uniqueId;
		public readonly Entity entity;
		public readonly EntityType type;
		public readonly string id;

		public EntityPack(long uniqueId, Entity entity, EntityType type, string id)
		{
			this.uniqueId = uniqueId;
			this.entity = entity;
			this.type = type;
			this.id = id;
		}
	}
}
