using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 鍛造藍圖: 依部位放入材料 (放入時從背包取出), 鍛造出藍圖的裝備
	/// </summary>
	public class BlueprintController
	{
		public Action<EquipInventoryItem, ForgeItem, InventoryEx, int> UpdateForgeProperty;

		public Action<Sprite, List<(string, BluePrintType, EquipPart)>> UpdateMaterials;

		public Action<int, EquipPartType, Sprite> SetMaterialImage;

		public Action<Sprite> SetForgeItemImage;

		public Action<int, EquipPartType, List<InventoryType>> OpenInvnetory;

		public Action<RectTransform, BluePrintType, EquipPart, InventoryEx> ShowMaterialTip;

		public Action HideMaterialTip;

		public Action<bool> SetConfirmState;

		public Action<InventoryEx> OpenFinalProperty;

		public Action<int, int> UpdateMoney;

		private StringTableController stringTable = new StringTableController();

		private ForgeItem forge;

		private EquipInventoryItem equip;

		/// <summary>
		/// 每一格材料所屬的部位
		/// </summary>
		private List<EquipPart> parts = new List<EquipPart>();

		private InventoryEx[] materials = new InventoryEx[0];

		private int costsMoney;

		public void OnBlueprintChange(ForgeItem forgeItem)
		{
			MaterialDontUse();
			forge = forgeItem;
			equip = Game.Data.Get<EquipInventoryItem>(forge.BaseEquipId);
			parts = forge.EquipParts.SelectMany(part => Enumerable.Repeat(part, part.GridCount)).ToList();
			materials = new InventoryEx[parts.Count];
			SetForgeItemImage?.Invoke(equip?.Icon);
			UpdateMaterials?.Invoke(null, parts.Select(part => (stringTable.GetValue("EquipPartType" + (int)part.PartType), forge.Type, part)).ToList());
			Refresh();
		}

		public InventoryEx GetCellItem(int index)
		{
			return materials[index];
		}

		/// <summary>
		/// 放入材料 (null 為取出), 原本的材料還回背包
		/// </summary>
		public void SetMaterial(int index, EquipPartType partType, InventoryEx itemEx)
		{
			Game.PlayData.PlayerInventory.Add(materials[index], 1);
			materials[index] = itemEx;
			if (itemEx != null)
			{
				Game.PlayData.PlayerInventory.Remove(itemEx, 1);
			}
			SetMaterialImage?.Invoke(index, partType, itemEx?.Item.Icon);
			Refresh();
		}

		/// <summary>
		/// 沒用到的材料還回背包
		/// </summary>
		public void MaterialDontUse()
		{
			for (int i = 0; i < materials.Length; i++)
			{
				Game.PlayData.PlayerInventory.Add(materials[i], 1);
				materials[i] = null;
			}
		}

		public void FinishForge()
		{
			InventoryEx final = CreateForgeItem();
			RollHurt(final);
			Game.PlayData.PlayerInventory.Add(final, 1);
			Game.PlayData.Player.Data[CharacterProperty.Money].Base -= costsMoney;
			Game.PlayData.AreaFriendly[Area.鐵匠舖] += Mathf.CeilToInt(costsMoney * 0.01f);
			Array.Clear(materials, 0, materials.Length);
			OpenFinalProperty?.Invoke(final);
		}

		public void ResetBlueprint()
		{
			for (int i = 0; i < materials.Length; i++)
			{
				SetMaterial(i, parts[i].PartType, null);
			}
		}

		/// <summary>
		/// 費用如淬鍊: 放入材料的售價總和
		/// </summary>
		private void Refresh()
		{
			int haveMoney = Game.PlayData.Player.Data[CharacterProperty.Money].Value;
			costsMoney = materials.Sum(m => m?.Item?.SellPrice ?? 0);
			UpdateMoney?.Invoke(haveMoney, costsMoney);
			UpdateForgeProperty?.Invoke(equip, forge, CreateForgeItem(), 0);
			SetConfirmState?.Invoke(materials.All(m => m != null) && costsMoney <= haveMoney);
		}

		/// <summary>
		/// 鍛造出的裝備, 記下用掉的材料 (拆解時退回)
		/// </summary>
		private InventoryEx CreateForgeItem()
		{
			InventoryEx final = new InventoryEx() { ItemId = forge.BaseEquipId };
			final.ForgeMaterials = materials.Where(m => m != null).GroupBy(m => m.ItemId).ToDictionary(g => g.Key, g => g.Count());
			return final;
		}

		/// <summary>
		/// 傷害與孔數在鍛造屬性顯示的範圍內 (WgForgeProperty)
		/// </summary>
		private void RollHurt(InventoryEx final)
		{
			if (final.Item?.ParentType == InventoryType.Weapon)
			{
				final.QuenchHoleCount = final.Level == InventoryLevel.White ? 0 : final.Level == InventoryLevel.Green ? UnityEngine.Random.Range(0, 2) : final.Level == InventoryLevel.Blue ? UnityEngine.Random.Range(1, 3) : 2;
			}
			HurtRang range = forge.HurtRangs.Find(x => x.Level == final.Level);
			if (final.Hurt == null || range == null)
				return;

			foreach (HurtType type in forge.HurtType)
			{
				int hurt = equip.Hurt[type];
				if (hurt == 0 || ((int)type >= 7 && (int)type <= 10))
					continue;

				float baseHurt = type != default(HurtType) ? hurt * .5f : 0f;
				float min = Mathf.RoundToInt((baseHurt + range.HurtRange.Min) * (1.0f - range.FloatRate * .01f));
				float max = Mathf.RoundToInt(baseHurt + range.HurtRange.Max);
				if (forge.HasRoof)
				{
					min = Mathf.Min(min, forge.RoofValue);
					max = Mathf.Min(max, forge.RoofValue);
				}
				final.Hurt[type] = Mathf.RoundToInt(UnityEngine.Random.Range(min, max));
			}
		}
	}
}
