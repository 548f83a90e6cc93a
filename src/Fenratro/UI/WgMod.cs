using System;
using Fenratro.Mod;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 模組列表的一格
	/// </summary>
	public class WgMod : WgButton
	{
		[SerializeField]
		private Text modName;

		[SerializeField]
		private Text version;

		private ModInfo modInfo;

		public Action<ModInfo, RectTransform> onSelected;

		public Action<ModInfo> onClicked;

		protected override void Awake()
		{
			base.Awake();
			SelectEvent.AddListener(() => onSelected?.Invoke(modInfo, GetComponent<RectTransform>()));
			Confrim.DownEvent.AddListener(() => onClicked?.Invoke(modInfo));
		}

		public void SetData(ModInfo modInfo)
		{
			this.modInfo = modInfo;
			if (modName != null)
			{
				modName.text = modInfo.Name;
			}
			if (version != null)
			{
				version.text = modInfo.Version;
			}
		}
	}
}
