using Newtonsoft.Json;
using QuikGraph;

namespace Fenratro.Data.Graph
{
	/// <summary>技能樹與天賦樹：節點間有向、可查前後節點的圖</summary>
	public class GameBidirectionalTree<T> : BidirectionalGraph<T, TreeEdge<T>> where T : BaseNode
	{
		/// <summary>讀取 Config/{path}.json 的樹</summary>
		public static GameBidirectionalTree<T> Load(string path, JsonSerializerSettings settings)
		{
			return Game.Resource.LoadJsonObject<GameBidirectionalTree<T>>($"Config/{path}.json", settings);
		}
	}
}
