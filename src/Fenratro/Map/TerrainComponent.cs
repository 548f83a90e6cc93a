using System.Threading.Tasks;
using Fenratro.Features;

namespace Fenratro.Map
{
	/// <summary>
	/// 地形場景: 玩家靠近時排入載入, 離開時排入釋放
	/// </summary>
	public class TerrainComponent : CullingEventComponent
	{
		/// <summary>
		/// near: 依名稱分到近距離載入的細節場景; far: 遠距離就載入的地形本體
		/// </summary>
		public enum LoadType
		{
			near,
			far
		}

		private readonly FenratroSceneManager manager;

		public string TerrainName { get; }

		public LoadType _loadType;

		public Task sceneLoadReq;

		public TerrainComponent(string terrainName, LoadType loadType, FenratroSceneManager manager, float enter, float leave) : base(enter, leave)
		{
			TerrainName = terrainName;
			_loadType = loadType;
			this.manager = manager;
		}

		public Task SceneLoadAsync()
		{
			sceneLoadReq = manager.LoadAsync(TerrainName);
			return sceneLoadReq;
		}

		protected override void OnCullingEnter()
		{
			manager.LoadScene(this, (int)EnterDistance);
		}

		protected override void OnCullingLeave()
		{
			sceneLoadReq = null;
			manager.UnloadScene(TerrainName);
		}
	}
}
