using System;
using System.Reflection;
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 點擊目標時可執行的動作, 名稱取點擊種類的顯示名稱
	/// </summary>
	public class TargetAction : ITargetAction
	{
		public MouseClickType ClickType { get; }

		public string Name { get; }

		public Key DefaultKey => Key.Confrim;

		public Sprite Icon { get; set; }

		public Func<object> Action { get; }

		public TargetAction(MouseClickType clickType, Func<object> action)
		{
			ClickType = clickType;
			Action = action;
			Name = typeof(MouseClickType).GetField(clickType.ToString())?.GetCustomAttribute<DisplayNameAttribute>()?.DisplayName ?? clickType.ToString();
		}
	}
}
