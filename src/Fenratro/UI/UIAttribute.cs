using System;

namespace Fenratro.UI
{
	// 介面的設定: 名稱, 是否預先載入, 是否接收射線, 開啟動畫, 群組
	[AttributeUsage(AttributeTargets.Class)]
	public class UIAttribute : System.Attribute
	{
		public string name;

		public bool preload;

		public bool raycaster;

		public UIAnimationType animation;

		public UIGroup group;
	}
}
