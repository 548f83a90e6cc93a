using Fenratro.Resource;

namespace Fenratro.Utility
{
	/// <summary>具名的 GameObject 池設定（目前只被建立，未被取用）</summary>
	public class GameObjectPool
	{
		public ICoroutineRunner Runner { get; }

		public string Name { get; }

		public int Size { get; }

		public GameObjectPool(ICoroutineRunner runner, string name, int size)
		{
			Runner = runner;
			Name = name;
			Size = size;
		}
	}
}
