/*
 * Json.NET contract resolver that has Ninject build CharacterManager dictionaries during
 * deserialization, so loaded entries fill an injected instance; all other types keep default
 * contracts.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Ninject;
using Ninject.Parameters;

namespace Fenratro.Data.Converter
{
	internal class GameSaveLoadContractResolver : DefaultContractResolver
	{
		private IKernel kernel;

		public GameSaveLoadContractResolver(IKernel kernel)
		{
			this.kernel = kernel;
		}

		protected override JsonDictionaryContract CreateDictionaryContract(Type objectType)
		{
			JsonDictionaryContract jsonDictionaryContract = base.CreateDictionaryContract(objectType);
			if (objectType == typeof(CharacterManager))
			{
				// Json.NET calls DefaultCreator for the empty dictionary before adding the loaded
				// entries.
				jsonDictionaryContract.DefaultCreator = () => CreateCharacterManager();
			}
			return jsonDictionaryContract;
		}

		private object CreateCharacterManager()
		{
			// Empty parameter array: resolution relies purely on kernel bindings.
			return kernel.Get<CharacterManager>(new System.Collections.Generic.List<IParameter>(0).ToArray());
		}
	}
}
