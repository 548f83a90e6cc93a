using FileHelpers;
using Fenratro.Resource;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
	/// <summary>
	/// 道具的基底 (裝備、一般道具、秘笈)
	/// </summary>
	public class InventoryItem : Item, IAfterItemParse
	{
		public string Name { get; set; }

		public string Description { get; set; }

		public string ImageName { get; set; }

		public InventoryType Type { get; set; }

		public InventoryLevel Level { get; set; }

		public int BuyPrice { get; set; }

		public int SellPrice { get; set; }

		public int StealValue { get; set; }

		public int Weight { get; set; }

		public int Durability { get; set; }

		/// <summary>
		/// 使用後是否移除
		/// </summary>
		public bool IsRemove { get; set; }

		/// <summary>
		/// 大類 (Type 的百位數)
		/// </summary>
		[JsonIgnore]
		public InventoryType ParentType => (InventoryType)((int)Type / 100);

		[FieldHidden, JsonIgnore]
		public Sprite Icon { get; private set; }

		public virtual void OnAfterItemParse(IResourceProvider res, IDataProvider data)
		{
			if (!string.IsNullOrEmpty(ImageName))
				Icon = res.Load<Sprite>(string.Format(GameConfig.IconPath, ImageName));
		}
	}
}
