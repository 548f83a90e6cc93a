using System;
using System.Collections.Generic;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 料理室控制器 (煉製控制器的料理配方)
	/// </summary>
	public class CookController
	{
		private AlchemyController alchemy;

		public Action<string, string> createItem;

		public Action<bool> showConfirmButton;

		public Action<bool> setMaterialListSelectable;

		public CookController(Sprite sprite)
		{
			alchemy = new AlchemyController(sprite);
		}

		public void LoadData()
		{
			alchemy.LoadData(false, false, true, false);
			foreach (AlchemyFormulaItem formula in alchemy.GetFormulas(AlchemyType.Cook))
			{
				createItem?.Invoke(formula.ItemId, alchemy.GetItemName(formula.ItemId));
			}
		}

		public void SetMaterial(WgCookMaterialCell cell, string materialId, int needCount)
		{
			int count = alchemy.GetItemCount(materialId);
			cell.SetData(alchemy.GetItemImage(materialId), materialId, alchemy.GetItemName(materialId), count, needCount);
			if (count < needCount)
			{
				cell.SetCountTextColor(Color.red);
				showConfirmButton?.Invoke(false);
				setMaterialListSelectable?.Invoke(false);
			}
		}

		public void AddItem(string id, int count)
		{
			alchemy.AddItem(id, count);
			// 成就分類 2: 料理
			alchemy.SetAchievement(2, id);
		}

		public void RemoveItem(string id, int count)
		{
			alchemy.RemoveItem(id, count);
		}

		public Sprite GetItemImage(string id)
		{
			return alchemy.GetItemImage(id);
		}

		public Dictionary<string, int> GetMaterials(string id)
		{
			return alchemy.GetMaterials(id, AlchemyType.Cook);
		}

		public string GetItemDescription(string id)
		{
			return alchemy.GetItemDescription(id);
		}
	}
}
