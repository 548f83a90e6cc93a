namespace Fenratro.UI
{
	public partial class WgCreateAnalyze
	{
		/// <summary>顯示進度數值，到 100 時通知分析完成</summary>
		private void OnValueChanged(int value)
		{
			progressValue.text = value + "%";
			if (value >= 100)
			{
				onAnalyzeCompleted?.Invoke();
			}
		}
	}
}
