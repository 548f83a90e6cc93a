// Working replacement for Artemis (entity component system, not served by any registry): systems processing the entities that hold their components.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Artemis.System
{
	public abstract class EntitySystem
	{
		private readonly Type[] types;
		private readonly Dictionary<int, Entity> actives = new Dictionary<int, Entity>();

		public bool IsEnabled { get; set; } = true;

		public IEnumerable<Entity> ActiveEntities => actives.Values;

		protected EntitySystem(params Type[] types)
		{
			this.types = types;
		}

		public virtual void OnAdded(Entity entity)
		{
		}

		public virtual void OnRemoved(Entity entity)
		{
		}

		protected virtual void ProcessEntities(IDictionary<int, Entity> entities)
		{
		}

		internal void Process() => ProcessEntities(actives);

		internal void Refresh(Entity entity)
		{
			if (types.All(entity.Has))
			{
				if (actives.TryAdd(entity.Id, entity))
				{
					OnAdded(entity);
				}
			}
			else
			{
				Remove(entity);
			}
		}

		internal void Remove(Entity entity)
		{
			if (actives.Remove(entity.Id))
			{
				OnRemoved(entity);
			}
		}
	}

	public abstract class EntityComponentProcessingSystem<T> : EntitySystem where T : Interface.IComponent
	{
		protected EntityComponentProcessingSystem() : base(typeof(T))
		{
		}

		public abstract void Process(Entity entity, T component);

		protected override void ProcessEntities(IDictionary<int, Entity> entities)
		{
			foreach (var entity in entities.Values)
			{
				Process(entity, entity.GetComponent<T>());
			}
		}
	}

	public abstract class EntityComponentProcessingSystem<T1, T2> : EntitySystem where T1 : Interface.IComponent where T2 : Interface.IComponent
	{
		protected EntityComponentProcessingSystem() : base(typeof(T1), typeof(T2))
		{
		}

		public abstract void Process(Entity entity, T1 component1, T2 component2);

		protected override void ProcessEntities(IDictionary<int, Entity> entities)
		{
			foreach (var entity in entities.Values)
			{
				Process(entity, entity.GetComponent<T1>(), entity.GetComponent<T2>());
			}
		}
	}
}
