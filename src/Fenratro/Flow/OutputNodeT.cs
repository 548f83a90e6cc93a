namespace Fenratro.Flow
{
	public abstract class OutputNode<T> : OutputNode, IOutput<T>
	{
		public new abstract T GetValue();

		protected override object GetOutputValue()
		{
			return GetValue();
		}
	}
}
