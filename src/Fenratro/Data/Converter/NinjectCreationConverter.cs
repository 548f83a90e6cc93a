/*
 * Json.NET creation converter that builds T instances through the Ninject kernel, so Json.NET
 * populates an injected instance. It applies only to exactly T, and only when the kernel can
 * resolve it.
 */
using System;

using Newtonsoft.Json.Converters;

using Ninject;
using Ninject.Syntax;

namespace Fenratro.Data.Converter
{
	public class NinjectCreationConverter<T> : CustomCreationConverter<T>
		where T : class
	{
		private IKernel kernel;

		public NinjectCreationConverter(IKernel kernel)
		{
			this.kernel = kernel;
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(T) == objectType && kernel.CanResolve(objectType);
		}

		public override T Create(Type objectType)
		{
			return kernel.Get<T>();
		}
	}
}
