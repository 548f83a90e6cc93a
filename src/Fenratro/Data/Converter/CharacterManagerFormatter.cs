/*
 * Supplies the MessagePack formatter that NinjectResolver hands out for CharacterManager. Both
 * directions throw NotSupportedException, so serializing or deserializing a CharacterManager
 * through MessagePack always fails.
 */
using System;
using MessagePack;
using MessagePack.Formatters;
using Ninject;

namespace Fenratro.Data.Converter
{
	public class CharacterManagerFormatter : IMessagePackFormatter<CharacterManager>
	{
		private IKernel kernel;

		public CharacterManagerFormatter(IKernel kernel)
		{
			this.kernel = kernel;
		}

		public CharacterManager Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
		{
			// The instance is requested from the Ninject kernel before the exception is thrown.
			var data = kernel.Get<CharacterManager>();
			throw new NotSupportedException();
		}

		public int Serialize(ref byte[] bytes, int offset, CharacterManager value, IFormatterResolver formatterResolver)
		{
			throw new NotSupportedException();
		}
	}
}
