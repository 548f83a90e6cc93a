namespace Fenratro.Flow
{
	/// <summary>
	/// 保存一個值的節點
	/// </summary>
	public class ValueNode<T> : OutputNode<T>, IInput
	{
		private T value;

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
			return value?.ToString() ?? "null";
		}
	}
}
