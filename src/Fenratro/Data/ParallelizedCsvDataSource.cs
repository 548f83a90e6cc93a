namespace Fenratro.Data
{
	/// <summary>
	/// 同 CsvDataSource, 各列平行解析
	/// </summary>
	public class ParallelizedCsvDataSource<T> : CsvDataSource<T> where T : Item
	{
		public ParallelizedCsvDataSource(byte[] data) : base(data, true)
		{
		}
	}
}
