using Fenratro.Data.Converter;
using Fenratro.Flow;
using Newtonsoft.Json;

namespace Fenratro.Data
{
	/// <summary>
	/// NPC 的作息排程 (Config/Schedule/&lt;Id&gt;.json 的流程圖)
	/// </summary>
	public class ScheduleGraph : BaseFlowGraph
	{
		[JsonIgnore]
		public string Id { get; }

		/// <summary>
		/// 從第幾個節點開始, -1 為從頭
		/// </summary>
		[JsonIgnore]
		public int StartIndex { get; set; } = -1;

		[JsonIgnore]
		public string StartGUID { get; set; }

		public ScheduleGraph(string id, string json)
		{
			Id = id;
			JsonConvert.PopulateObject(json, this, new BaseFlowGraphSerializerSettings());
		}
	}
}
