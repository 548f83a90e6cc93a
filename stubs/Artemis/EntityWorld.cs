// Working replacement for Artemis (entity component system, not served by any registry): world, entities, components, templates.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Artemis.Attributes;
using Artemis.Interface;
using Artemis.Manager;
using Artemis.System;

namespace Artemis
{
	public sealed class EntityWorld
	{
		private readonly Dictionary<string, IEntityTemplate> templates = new Dictionary<string, IEntityTemplate>();
		private readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();
		private readonly HashSet<Entity> changed = new HashSet<Entity>();
		private readonly List<Entity> deleted = new List<Entity>();
		private int nextId;
		private long nextUniqueId;

		public EntityManager EntityManager { get; }
		public SystemManager SystemManager { get; } = new SystemManager();

		public EntityWorld()
		{
			EntityManager = new EntityManager(this);
		}

		// creates every [ArtemisEntitySystem] system and every [ArtemisEntityTemplate] template of the assembly
		public void InitializeAll(Assembly assembly)
		{
			foreach (var type in assembly.GetTypes())
			{
				if (type.IsDefined(typeof(ArtemisEntitySystemAttribute), false) && typeof(EntitySystem).IsAssignableFrom(type))
				{
					SystemManager.Systems.Add((EntitySystem)Activator.CreateInstance(type));
				}
				var template = type.GetCustomAttribute<ArtemisEntityTemplateAttribute>(false);
				if (template != null && typeof(IEntityTemplate).IsAssignableFrom(type))
				{
					templates[template.Name] = (IEntityTemplate)Activator.CreateInstance(type);
				}
			}
		}

		public Entity CreateEntity()
		{
			var entity = new Entity(this, nextId++, nextUniqueId++);
			entities.Add(entity.Id, entity);
			return entity;
		}

		public Entity CreateEntityFromTemplate(string name, params object[] args) =>
			templates[name].BuildEntity(CreateEntity(), this, args);

		// deletes the entities removed since the last update, refreshes the systems' entities, then runs the enabled systems
		public void Update()
		{
			DeletePending();
			var refreshed = changed.ToArray();
			changed.Clear();
			foreach (var entity in refreshed)
			{
				if (entities.ContainsKey(entity.Id))
				{
					SystemManager.Systems.ForEach(system => system.Refresh(entity));
				}
			}
			foreach (var system in SystemManager.Systems.ToArray())
			{
				if (system.IsEnabled)
				{
					system.Process();
				}
			}
		}

		public void Clear()
		{
			deleted.AddRange(entities.Values);
			DeletePending();
		}

		internal void Changed(Entity entity) => changed.Add(entity);

		internal void Delete(Entity entity) => deleted.Add(entity);

		private void DeletePending()
		{
			while (deleted.Count > 0)
			{
				var entity = deleted[deleted.Count - 1];
				deleted.RemoveAt(deleted.Count - 1);
				if (!entities.Remove(entity.Id))
				{
					continue;
				}
				changed.Remove(entity);
				SystemManager.Systems.ForEach(system => system.Remove(entity));
				foreach (var component in entity.TakeComponents())
				{
					EntityManager.OnRemoved(entity, component);
				}
			}
		}
	}

	public sealed class Entity
	{
		private readonly EntityWorld world;
		private readonly Dictionary<Type, IComponent> components = new Dictionary<Type, IComponent>();

		public int Id { get; }
		public long UniqueId { get; }
		public IEnumerable<IComponent> Components => components.Values;

		internal Entity(EntityWorld world, int id, long uniqueId)
		{
			this.world = world;
			Id = id;
			UniqueId = uniqueId;
		}

		public void AddComponent<T>(T component) where T : IComponent => Add(typeof(T), component);

		public T GetComponent<T>() where T : IComponent => components.TryGetValue(typeof(T), out var component) ? (T)component : default(T);

		public bool HasComponent<T>() where T : IComponent => components.ContainsKey(typeof(T));

		public void RemoveComponent<T>() where T : IComponent => Remove(typeof(T));

		public void RemoveComponent(ComponentType type) => Remove(type.Type);

		internal IComponent[] TakeComponents()
		{
			var all = components.Values.ToArray();
			components.Clear();
			return all;
		}

		internal bool Has(Type type) => components.ContainsKey(type);

		private void Add(Type type, IComponent component)
		{
			components[type] = component;
			world.Changed(this);
			world.EntityManager.OnAdded(this, component);
		}

		private void Remove(Type type)
		{
			if (components.Remove(type, out var component))
			{
				world.Changed(this);
				world.EntityManager.OnRemoved(this, component);
			}
		}
	}

	public sealed class ComponentType
	{
		internal readonly Type Type;

		internal ComponentType(Type type)
		{
			Type = type;
		}
	}
}

namespace Artemis.Interface
{
	public interface IComponent
	{
	}

	public interface IEntityTemplate
	{
		Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args);
	}
}

namespace Artemis.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ArtemisEntitySystemAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ArtemisEntityTemplateAttribute : Attribute
	{
		public string Name { get; }

		public ArtemisEntityTemplateAttribute(string name)
		{
			Name = name;
		}
	}
}

namespace Artemis.Manager
{
	public sealed class EntityManager
	{
		private readonly EntityWorld world;

		public event Action<Entity, IComponent> AddedComponentEvent;
		public event Action<Entity, IComponent> RemovedComponentEvent;

		internal EntityManager(EntityWorld world)
		{
			this.world = world;
		}

		// the entity leaves the world at the next update
		public void Remove(Entity entity) => world.Delete(entity);

		internal void OnAdded(Entity entity, IComponent component) => AddedComponentEvent?.Invoke(entity, component);

		internal void OnRemoved(Entity entity, IComponent component) => RemovedComponentEvent?.Invoke(entity, component);
	}

	public sealed class SystemManager
	{
		internal readonly List<EntitySystem> Systems = new List<EntitySystem>();

		public T GetSystem<T>() where T : EntitySystem => Systems.OfType<T>().FirstOrDefault();
	}

	public static class ComponentTypeManager
	{
		public static ComponentType GetTypeFor(Type type) => new ComponentType(type);
	}
}
