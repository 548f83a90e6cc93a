using Fenratro.Data.Converter;
using Newtonsoft.Json;

namespace Fenratro.Flow
{
	/// <summary>
	/// 由 Config/MovieEvent/*.json 讀出的演出流程圖
	/// </summary>
	public class MovieEventGraph : BaseFlowGraph
	{
		public MovieEventGraph(string json)
		{
			JsonConvert.PopulateObject(json, this, new BaseFlowGraphSerializerSettings());
		}
	}
}
