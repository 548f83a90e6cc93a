using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 開關
	/// </summary>
	public class WgToggle : WgButton
	{
		[SerializeField]
		private Toggle toggle;

		private bool isOn;

		public Action<bool> onValueChanged;

		public bool IsOn
		{
			get { return isOn; }
			set
			{
				isOn = value;
				if (toggle != null)
				{
					toggle.isOn = value;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			Confrim.DownEvent.AddListener(() =>
			{
				IsOn = !IsOn;
				onValueChanged?.Invoke(IsOn);
			});
		}
	}
}
