using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 設定畫面的螢幕分頁: 全螢幕
	/// </summary>
	public class WgScreen : WgSettingPanel
	{
		[SerializeField]
		private Text blockTitle;

		[SerializeField]
		private Text textFullScreen;

		[SerializeField]
		private WgToggle toggleFullScreen;

		private bool isFullScreen;

		public StringTableController StringTable { get; set; }

		protected override void Start()
		{
			base.Start();
			isFullScreen = GameSetting.FullScreen;
			if (blockTitle != null)
			{
				blockTitle.text = StringTable?.GetValue("UISettingScreen");
			}
			if (textFullScreen != null)
			{
				textFullScreen.text = StringTable?.GetValue("UIFullScreen");
			}
			if (toggleFullScreen != null)
			{
				toggleFullScreen.IsOn = isFullScreen;
				toggleFullScreen.onValueChanged += on => isFullScreen = on;
			}
		}

		public override void Refresh()
		{
			isFullScreen = GameSetting.FullScreen;
			if (toggleFullScreen != null)
			{
				toggleFullScreen.IsOn = isFullScreen;
			}
			new GraphicsSettingController { Model = GameSetting.Graphics }.ApplySetting();
		}

		public override void Apply()
		{
			GameSetting.FullScreen = isFullScreen;
			Screen.SetResolution(Mathf.Max(640, (int)GameSetting.WindowSizeX), Mathf.Max(480, (int)GameSetting.WindowSizeY), GameSetting.FullScreen);
			new GraphicsSettingController { Model = GameSetting.Graphics }.ApplySetting();
			GameSetting.SaveToFile();
		}
	}
}
