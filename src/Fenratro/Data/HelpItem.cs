using FileHelpers;
using Fenratro.Resource;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 說明頁
	/// </summary>
	public class HelpItem : Item, IAfterItemParse
	{
		public HelpCatalogType CatalogType { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public string IconName { get; set; }

		[FieldHidden, JsonIgnore]
		public Sprite Icon { get; private set; }

		public void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			if (!string.IsNullOrEmpty(IconName))
				Icon = res.Load<Sprite>(string.Format(GameConfig.HelpImagePath, IconName));
		}
	}
}
