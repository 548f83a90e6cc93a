namespace Fenratro.Flow
{
	/// <summary>
	/// 流程圖的變數
	/// </summary>
	public class VariableNode<T> : OutputNode<T>, IInput
	{
		private T value;

		public VariableNode()
		{
		}

		public VariableNode(T value)
		{
			this.value = value;
		}

		public override T GetValue()
		{
			return value;
		}

		public void SetValue(object obj)
		{
			value = (T)obj;
		}

		public override string ToString()
		{
			return typeof(T).Name + " " + (value?.ToString() ?? "null");
		}
	}
}
