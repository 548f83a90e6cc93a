// Working replacement for Ninject (not served by any registry): a kernel resolving bindings with constructor and [Inject] property injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ninject.Activation;
using Ninject.Activation.Caching;
using Ninject.Components;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject
{
	public interface IKernel
	{
		ComponentContainer Components { get; }
		T Get<T>(params IParameter[] parameters);
		T Get<T>(string name, params IParameter[] parameters);
		bool CanResolve(Type type);
		void Inject(object instance);
		void Release(object instance);
		BindingBuilder<T> Rebind<T>();
	}

	public interface IInitializable
	{
		void Initialize();
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Constructor)]
	public class InjectAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property)]
	public class OptionalAttribute : Attribute
	{
	}

	public class StandardKernel : IKernel
	{
		private readonly Dictionary<Type, List<Binding>> bindings = new Dictionary<Type, List<Binding>>();
		private readonly HashSet<Type> constructing = new HashSet<Type>();
		private readonly ActivationCache cache = new ActivationCache();

		public ComponentContainer Components { get; }

		public StandardKernel(params NinjectModule[] modules)
		{
			Components = new ComponentContainer(cache);
			Bind<IKernel>().ToConstant(this);
			foreach (var module in modules)
			{
				module.OnLoad(this);
			}
		}

		internal BindingBuilder<T> Bind<T>()
		{
			var binding = new Binding();
			if (!bindings.TryGetValue(typeof(T), out var list))
			{
				bindings[typeof(T)] = list = new List<Binding>();
			}
			list.Add(binding);
			return new BindingBuilder<T>(binding);
		}

		public BindingBuilder<T> Rebind<T>()
		{
			bindings.Remove(typeof(T));
			return Bind<T>();
		}

		public T Get<T>(params IParameter[] parameters) => (T)Resolve(typeof(T), null, parameters);

		public T Get<T>(string name, params IParameter[] parameters) => (T)Resolve(typeof(T), name, parameters);

		public bool CanResolve(Type type) => FindBinding(type, null) != null || IsSelfBindable(type);

		public void Inject(object instance)
		{
			if (instance == null || !cache.Activated.Add(instance))
			{
				return;
			}
			foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (property.IsDefined(typeof(InjectAttribute), true) && property.GetSetMethod() != null)
				{
					property.SetValue(instance, Resolve(property.PropertyType, null, Array.Empty<IParameter>()));
				}
			}
			(instance as IInitializable)?.Initialize();
		}

		public void Release(object instance)
		{
			foreach (var binding in bindings.Values.SelectMany(list => list))
			{
				if (binding.HasInstance && ReferenceEquals(binding.Instance, instance))
				{
					binding.HasInstance = false;
					binding.Instance = null;
				}
			}
			cache.Activated.Remove(instance);
		}

		private object Resolve(Type service, string name, IParameter[] parameters)
		{
			var binding = FindBinding(service, name);
			if (binding == null && (name != null || !IsSelfBindable(service)))
			{
				throw new InvalidOperationException($"Ninject: no binding for {service}{(name == null ? "" : " named " + name)}");
			}
			if (binding != null && binding.HasInstance)
			{
				return binding.Instance;
			}
			object instance;
			if (binding == null)
			{
				instance = Construct(service, parameters);
			}
			else if (binding.Method != null)
			{
				instance = binding.Method(new Context(this));
			}
			else if (binding.HasConstant)
			{
				instance = binding.Constant;
			}
			else
			{
				instance = Construct(binding.Implementation ?? service, binding.Parameters.Concat(parameters));
			}
			if (binding != null && binding.Singleton)
			{
				binding.Instance = instance;
				binding.HasInstance = true;
			}
			Inject(instance);
			return instance;
		}

		private Binding FindBinding(Type service, string name)
		{
			if (!bindings.TryGetValue(service, out var list) || list.Count == 0)
			{
				return null;
			}
			if (name != null)
			{
				return list.Find(b => b.Name == name);
			}
			return list.Find(b => b.Name == null) ?? list[0];
		}

		private static bool IsSelfBindable(Type type) =>
			!type.IsInterface && !type.IsAbstract && !type.IsValueType && type != typeof(string) && !type.ContainsGenericParameters;

		// the public constructor with the most parameters that can all be supplied
		private object Construct(Type type, IEnumerable<IParameter> parameters)
		{
			var arguments = parameters.OfType<ConstructorArgument>().ToList();
			ConstructorInfo best = null;
			foreach (var ctor in type.GetConstructors())
			{
				var ps = ctor.GetParameters();
				if ((best == null || ps.Length > best.GetParameters().Length) && ps.All(p => CanSupply(p, arguments)))
				{
					best = ctor;
				}
			}
			if (best == null)
			{
				throw new InvalidOperationException($"Ninject: no constructor of {type} can be resolved");
			}
			if (!constructing.Add(type))
			{
				throw new InvalidOperationException($"Ninject: cyclic dependency on {type}");
			}
			try
			{
				return best.Invoke(best.GetParameters().Select(p => Supply(p, arguments)).ToArray());
			}
			finally
			{
				constructing.Remove(type);
			}
		}

		private bool CanSupply(ParameterInfo p, List<ConstructorArgument> arguments) =>
			arguments.Exists(a => a.Name == p.Name) || p.HasDefaultValue || p.IsDefined(typeof(OptionalAttribute)) || CanResolve(p.ParameterType);

		private object Supply(ParameterInfo p, List<ConstructorArgument> arguments)
		{
			var argument = arguments.Find(a => a.Name == p.Name);
			if (argument != null)
			{
				return argument.Value;
			}
			if (CanResolve(p.ParameterType))
			{
				return Resolve(p.ParameterType, null, Array.Empty<IParameter>());
			}
			if (p.HasDefaultValue)
			{
				return p.DefaultValue;
			}
			return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
		}

		private class Context : IContext
		{
			public IKernel Kernel { get; }

			public Context(IKernel kernel)
			{
				Kernel = kernel;
			}
		}
	}
}

namespace Ninject.Activation
{
	public interface IContext
	{
		IKernel Kernel { get; }
	}
}

namespace Ninject.Activation.Caching
{
	public interface IActivationCache
	{
		void Clear();
	}

	// objects already injected; Inject skips them until Clear or Release
	internal class ActivationCache : IActivationCache
	{
		public readonly HashSet<object> Activated = new HashSet<object>(ReferenceEqualityComparer.Instance);

		public void Clear() => Activated.Clear();
	}
}

namespace Ninject.Components
{
	public class ComponentContainer
	{
		private readonly object[] components;

		internal ComponentContainer(params object[] components)
		{
			this.components = components;
		}

		public T Get<T>() => components.OfType<T>().FirstOrDefault();
	}
}

namespace Ninject.Parameters
{
	public interface IParameter
	{
	}

	public class ConstructorArgument : IParameter
	{
		public string Name { get; }
		public object Value { get; }

		public ConstructorArgument(string name, object value)
		{
			Name = name;
			Value = value;
		}
	}
}
