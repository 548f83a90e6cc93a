/*
 * MessagePack resolver that routes CharacterManager to one shared CharacterManagerFormatter built
 * around the kernel. Every other type goes to ContractlessStandardResolver.
 */
using System;
using MessagePack;
using MessagePack.Formatters;
using Ninject;

using Fenratro.Utility;

namespace Fenratro.Data.Converter
{
	public class NinjectResolver : IFormatterResolver
	{
		CharacterManagerFormatter characterManagerFormatter;

		public NinjectResolver(IKernel kernel)
		{
			characterManagerFormatter = new CharacterManagerFormatter(kernel);
		}

		public IMessagePackFormatter<T> GetFormatter<T>()
		{
			if (typeof(T) == typeof(CharacterManager))
			{
				return characterManagerFormatter as IMessagePackFormatter<T>;
			}
			return MessagePack.Resolvers.ContractlessStandardResolver.Instance.GetFormatter<T>();
		}
	}
}
