using Newtonsoft.Json;

namespace Fenratro.Flow
{
	/// <summary>
	/// 流程圖節點的基底, 公開欄位即序列化的參數
	/// </summary>
	public abstract class OutputNode : IOutput
	{
		[JsonIgnore]
		public INodeGraph Graph { get; private set; }

		public virtual void OnAfterDeserialize(BaseFlowGraph graph)
		{
			Graph = graph;
		}

		public object GetValue()
		{
			return GetOutputValue();
		}

		protected abstract object GetOutputValue();
	}
}
