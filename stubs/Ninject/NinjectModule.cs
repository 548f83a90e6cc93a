// Working replacement for Ninject (not served by any registry): modules and the binding syntax they use.
using System;
using System.Collections.Generic;
using Ninject.Activation;
using Ninject.Parameters;
using Ninject.Syntax;

namespace Ninject.Modules
{
	public abstract class NinjectModule
	{
		public IKernel Kernel { get; private set; }

		public virtual string Name => GetType().FullName;

		public abstract void Load();

		protected BindingBuilder<T> Bind<T>() => ((StandardKernel)Kernel).Bind<T>();

		internal void OnLoad(StandardKernel kernel)
		{
			Kernel = kernel;
			Load();
		}
	}
}

namespace Ninject.Syntax
{
	internal class Binding
	{
		public Type Implementation;
		public Func<IContext, object> Method;
		public bool HasConstant;
		public object Constant;
		public string Name;
		public bool Singleton;
		public bool HasInstance;
		public object Instance;
		public readonly List<IParameter> Parameters = new List<IParameter>();
	}

	public class BindingBuilder<T>
	{
		private readonly Binding binding;

		internal BindingBuilder(Binding binding)
		{
			this.binding = binding;
		}

		public BindingBuilder<T> To<TImplementation>() where TImplementation : T
		{
			binding.Implementation = typeof(TImplementation);
			return this;
		}

		public BindingBuilder<T> ToSelf()
		{
			binding.Implementation = typeof(T);
			return this;
		}

		public BindingBuilder<T> ToMethod(Func<IContext, T> method)
		{
			binding.Method = context => method(context);
			return this;
		}

		public BindingBuilder<T> ToConstant(T value)
		{
			binding.HasConstant = true;
			binding.Constant = value;
			return this;
		}

		public BindingBuilder<T> InSingletonScope()
		{
			binding.Singleton = true;
			return this;
		}

		public BindingBuilder<T> Named(string name)
		{
			binding.Name = name;
			return this;
		}

		public BindingBuilder<T> WithConstructorArgument(string name, object value)
		{
			binding.Parameters.Add(new ConstructorArgument(name, value));
			return this;
		}
	}
}
