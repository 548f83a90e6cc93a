/*
 * Runs the forging panel's three cells: cell 0 holds the equipment, and cells 1 and 2 hold bonus
 * materials that can each supply one extra buff. Anything placed in a cell is taken out of the
 * player inventory and added back when it is replaced or cancelled. The panel is redrawn only
 * through the public Action callbacks. StartQuench relies on the money values cached by the most
 * recent ComputePrice call. It writes the chosen buff ids into the equipment's QuenchEffect list,
 * puts the equipment back into the inventory, takes the money and raises the smithy's
 * friendliness.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
	public class QuenchController
	{
		public QuenchController()
		{
			// Starts with no equipment and two empty material slots, which are never resized here.
			quenchItemEx = null;
			useBonus = new List<InventoryEx>()
			{
				null,
				null
			};
		}

		/// <summary>
		/// 打開淬鍊屬性面板
		/// </summary>
		public Action<InventoryEx, Sprite> OpenFinalProperty;

		/// <summary>
		/// 打開淬鍊道具面板
		/// </summary>
		public Action<int, Sprite, Sprite> SetMaterialImage;

		/// <summary>
		/// 外部提示
		/// </summary>
		public Action<bool> SetConfirmState;

		public Action<InventoryEx> UpdateBaseProperty;

		/// <summary>
		/// 更新淬鍊面板
		/// </summary>
		public Action<List<BufferItem>, BufferItem, BufferItem> UpdateQuenchProperty;

		/// <summary>
		/// 顯示打了幾個孔
		/// </summary>
		public Action<int> ShowHole;

		/// <summary>
		/// 顯示是否可淬鍊
		/// </summary>
		public Action<bool> ShowCanNotQuenchTip;

		/// <summary>
		/// 更新金錢顯示
		/// </summary>
		public Action<int, int> UpdateMoney;

		/// <summary>
		/// The equipment in cell 0, kept outside the player inventory while it is placed.
		/// </summary>
		private InventoryEx quenchItemEx;

		/// <summary>
		/// Material slots: cell 1 maps to index 0 and cell 2 to index 1, so every access subtracts
		/// one from the cell index.
		/// </summary>
		private List<InventoryEx> useBonus;

		/// <summary>
		/// Buff ids for the preview, filled by GetQuenchBuffs; AddEffects uses its own locals, not
		/// these fields.
		/// </summary>
		private string firstBuff = string.Empty;

		private string secondBuff = string.Empty;

		/// <summary>
		/// 開始淬煉
		/// </summary>
		public void StartQuench()
		{
			// 檢查材料
			if (!CheckMaterials())
			{
				return;
			}

			// costsMoney and haveMoney are not recomputed here, so they hold whatever the last
			// ComputePrice call stored.
			if (costsMoney > haveMoney)
			{
				string txt = Game.Data.GetString("UIQuenchDialog1");
				txt = string.Format(txt, costsMoney);
				Game.UI.ShowDialog(string.Empty, txt);
				return;
			}
			// The effects must be written before the item goes back into the inventory, so the
			// added entry carries the new buffs.
			AddEffects();
			// Removes one inventory entry with the same Id, if there is one, before the quenched
			// item is added, so the player keeps a single copy.
			InventoryEx equipEx = Game.PlayData.PlayerInventory.Find(item => item.Id != null && item.Id == quenchItemEx.Id);
			if (equipEx != null)
			{
				Game.PlayData.PlayerInventory.Remove(equipEx, 1);
			}
			Game.PlayData.PlayerInventory.Add(quenchItemEx, 1);
			// 初始化結果物品面板
			Sprite sprite = quenchItemEx.Item.Icon;
			OpenFinalProperty?.Invoke(quenchItemEx, sprite);
			//扣錢
			Game.PlayData.Player.Data[CharacterProperty.Money].Base -= costsMoney;
			//友好度
			Game.PlayData.AreaFriendly[Area.鐵匠舖] += Mathf.CeilToInt(costsMoney * 0.01f);
		}

		/// <summary>
		/// 將道具孔的buff添加到物品上
		/// </summary>
		private void AddEffects()
		{
			// 預設使用物品身上的buff
			string firstBuff = quenchItemEx.QuenchEffect.Count >= 1 ? quenchItemEx.QuenchEffect[0] : string.Empty;
			// Defaults to the buffs already on the equipment, and a missing slot becomes an empty
			// string. A material then overrides its own slot. A material with an empty
			// BuffAddition logs an error and leaves that slot unchanged.
			string secondBuff = quenchItemEx.QuenchEffect.Count >= 2 ? quenchItemEx.QuenchEffect[1] : string.Empty;
			// 如果有使用淬鍊道具，那用淬鍊道具提供的buff，如果淬鍊道具沒填，那就用物品身上的
			if (useBonus[0] != null)
			{
				NormalInventoryItem item = useBonus[0].Item as NormalInventoryItem;
				if (item.BuffAddition.IsNullOrEmpty())
				{
					Logger.LogError($"物品{item.Id} : {item.Name}沒有填附加狀態欄位，請填表");
				}
				else
				{
					firstBuff = item.BuffAddition;
				}
			}
			if (useBonus[1] != null)
			{
				NormalInventoryItem item = useBonus[1].Item as NormalInventoryItem;
				if (item.BuffAddition.IsNullOrEmpty())
				{
					Logger.LogError($"物品{item.Id} : {item.Name}沒有填附加狀態欄位，請填表");
				}
				else
				{
					secondBuff = item.BuffAddition;
				}
			}
			// An item that was never quenched gets two new entries; otherwise indices 0 and 1 are
			// overwritten. For example, ["A","B"] with a cell-2 material giving "C" becomes
			// ["A","C"].
			if (quenchItemEx.QuenchEffect.Count == 0)
			{
				quenchItemEx.QuenchEffect.Add(firstBuff);
				quenchItemEx.QuenchEffect.Add(secondBuff);
			}
			else
			{
				quenchItemEx.QuenchEffect[0] = firstBuff;
				quenchItemEx.QuenchEffect[1] = secondBuff;
			}
		}

		/// <summary>
		/// 把裝備或道具放進去格子
		/// </summary>
		/// <param name="cellIndex"></param> 要放進去哪一個格子
		/// <param name="itemEx"></param> 要放進去的物件
		public void SetMaterial(int cellIndex, InventoryEx itemEx)
		{
			// Hides the tip first; only the zero-hole branch below shows it again.
			ShowCanNotQuenchTip?.Invoke(false);
			if (cellIndex == 0) //設定底下的裝備
			{
				// Swapping equipment first puts the previous piece back into the inventory.
				if (quenchItemEx != null) //底下已經放裝備了，那就先把物品還回去
				{
					Game.PlayData.PlayerInventory.Add(quenchItemEx, 1);
				}
				//放入裝備
				quenchItemEx = itemEx;
				Game.PlayData.PlayerInventory.Remove(itemEx, 1);
				// Callback arguments are the cell, the icon of the item placed there, and the icon
				// of an existing hole buff.
				SetMaterialImage?.Invoke(0, itemEx?.Item.Icon, null);
				//其他材料先還回去
				foreach (InventoryEx item in useBonus)
				{
					if (item != null)
					{
						Game.PlayData.PlayerInventory.Add(item, 1);
					}
				}
				useBonus = new List<InventoryEx>()
				{
					null,
					null
				};
				//更新基本屬性
				UpdateBaseProperty?.Invoke(itemEx);
				//更新淬鍊屬性
				UpdateQuenchProperty?.Invoke(null, null, null);
				//顯示孔
				int holeCount = quenchItemEx.QuenchHoleCount;
				ShowHole?.Invoke(holeCount);
				//顯示無法淬鍊
				if (holeCount == 0)
				{
					ShowCanNotQuenchTip?.Invoke(true);
					return;
				}
				else
				{
					// Material cells show the icon of the forging item that matches the buff
					// already in each hole.
					Sprite icon1 = GetItemInHole(0);
					SetMaterialImage?.Invoke(1, null, icon1);
					Sprite icon2 = GetItemInHole(1);
					SetMaterialImage?.Invoke(2, null, icon2);
				}
			}
			else
			{ //設定材料
				// Replacing a material returns the earlier one to the inventory first.
				if (useBonus[cellIndex - 1] != null)
				{
					Game.PlayData.PlayerInventory.Add(useBonus[cellIndex - 1], 1);
				}
				useBonus[cellIndex - 1] = itemEx;
				Game.PlayData.PlayerInventory.Remove(itemEx, 1);
				SetMaterialImage?.Invoke(cellIndex, itemEx?.Item.Icon, null);
				//更新淬鍊屬性
				if (quenchItemEx != null)
				{
					// The preview lists the equipment's base buffs plus the two hole buffs, each
					// resolved from its id; an empty id gives null.
					List<BufferItem> itemProperty = GetInitialBuff();
					GetQuenchBuffs();//取得要穿刺的屬性
					BufferItem firstBufferItem = !firstBuff.IsNullOrEmpty() ? Game.Data.Get<BufferItem>(firstBuff) : null;
					BufferItem secondBufferItem = !secondBuff.IsNullOrEmpty() ? Game.Data.Get<BufferItem>(secondBuff) : null;
					UpdateQuenchProperty?.Invoke(itemProperty, firstBufferItem, secondBufferItem);
				}
			}
			//可以淬鍊與否
			bool canQuench = CheckMaterials();
			SetConfirmState?.Invoke(canQuench);
			//計算金額
			ComputePrice();
		}

		/// <summary>
		/// 取消道具孔的擺放
		/// </summary>
		/// <param name="idx"></param>
		public void OnCellCancel(int idx)
		{
			if (idx == 0)
			{
				// Cancelling cell 0 returns the equipment together with every material and clears
				// the whole panel.
				if (quenchItemEx == null)
				{
					return;
				}
				SetMaterialImage?.Invoke(idx, null, null);
				Game.PlayData.PlayerInventory.Add(quenchItemEx, 1);
				quenchItemEx = null;
				//其他材料先還回去
				foreach (InventoryEx item in useBonus)
				{
					if (item != null)
					{
						Game.PlayData.PlayerInventory.Add(item, 1);
					}
				}
				useBonus = new List<InventoryEx>()
				{
					null,
					null
				};
				ShowHole?.Invoke(0);
				//更新基本屬性
				UpdateBaseProperty?.Invoke(null);
				//更新淬鍊屬性
				UpdateQuenchProperty?.Invoke(null, null, null);
				SetConfirmState?.Invoke(false);
				ShowCanNotQuenchTip?.Invoke(false);
			}
			else
			{
				// An empty material cell is a no-op.
				if (useBonus[idx - 1] == null)
				{
					return;
				}
				// After removal the cell shows the icon for the buff already in that hole again.
				Sprite icon = GetItemInHole(idx - 1);
				SetMaterialImage?.Invoke(idx, null, icon);
				Game.PlayData.PlayerInventory.Add(useBonus[idx - 1], 1);
				useBonus[idx - 1] = null;
				// With no materials left, the buff preview is cleared and confirm is disabled.
				if (!CheckMaterials())
				{
					UpdateQuenchProperty?.Invoke(null, null, null);
					SetConfirmState?.Invoke(false);
				}
				else
				{
					List<BufferItem> itemProperty = GetInitialBuff();
					GetQuenchBuffs();
					BufferItem firstBufferItem = !firstBuff.IsNullOrEmpty() ? Game.Data.Get<BufferItem>(firstBuff) : null;
					BufferItem secondBufferItem = !secondBuff.IsNullOrEmpty() ? Game.Data.Get<BufferItem>(secondBuff) : null;
					UpdateQuenchProperty?.Invoke(itemProperty, firstBufferItem, secondBufferItem);
				}
				ComputePrice();
			}
		}

		/// <summary>
		/// 更新畫面
		/// </summary>
		public void RefreshView()
		{
			// Sets the equipment and each existing slot to null without adding anything to the
			// inventory, so call ReturnInventory first if the items must go back.
			quenchItemEx = null;
			for (int i = 0; i < useBonus.Count; i++)
			{
				useBonus[i] = null;
			}
			UpdateBaseProperty?.Invoke(null);
			UpdateQuenchProperty?.Invoke(null, null, null);
			SetConfirmState?.Invoke(false);
			//計算金額
			ComputePrice();
		}

		/// <summary>
		/// 檢查有無放入裝備
		/// </summary>
		/// <returns></returns>
		public bool CheckMaterials()
		{
			// Returns true only when equipment is placed and at least one material slot is filled.
			if (quenchItemEx == null) //至少要有1個物品才可以淬鍊
			{
				return false;
			}
			bool cantChange = false;
			foreach (InventoryEx item in useBonus)
			{
				if (item != null)
				{
					cantChange = true;
					break;
				}
			}
			return cantChange;
		}

		/// <summary>
		/// 取出此格子的物件
		/// </summary>
		/// <param name="cellIndex"></param>
		/// <returns></returns>
		public InventoryEx GetCellItem(int cellIndex)
		{
			// Cell 0 is the equipment and cells 1–2 are materials; any other index gives null.
			switch (cellIndex)
			{
				case 0:
					return quenchItemEx;

				case 1:
				case 2:
					return useBonus[cellIndex - 1];
			}
			return null;
		}

		/// <summary>
		/// 把道具還給背包
		/// </summary>
		public void ReturnInventory()
		{
			if (quenchItemEx != null)
			{
				Game.PlayData.PlayerInventory.Add(quenchItemEx, 1);
				quenchItemEx = null;
			}
			foreach (InventoryEx item in useBonus)
			{
				if (item != null)
				{
					Game.PlayData.PlayerInventory.Add(item, 1);
				}
			}
			// Leaves the list with no slots, unlike the two null slots set by the constructor and
			// by equipment changes.
			useBonus.Clear();
		}

		/// <summary>
		/// 裝備身上原本的屬性
		/// </summary>
		/// <returns></returns>
		private List<BufferItem> GetInitialBuff()
		{
			// Returns null when there is no equipment or the item is not an EquipInventoryItem;
			// otherwise it lists the resolved EffectId buffs, skipping unknown ids, and can be
			// empty.
			EquipInventoryItem equipInventoryItem = quenchItemEx?.Item as EquipInventoryItem;
			if (equipInventoryItem == null)
			{
				return null;
			}
			List<BufferItem> buffItem = new List<BufferItem>();
			if (equipInventoryItem.EffectId != null && equipInventoryItem.EffectId.Count > 0)
			{
				foreach (var effectId in equipInventoryItem.EffectId)
				{
					BufferItem tempBuff = Game.Data.Get<BufferItem>(effectId);
					if (tempBuff == null)
					{
						continue;
					}
					else
					{//不為空的才需給予數值
						buffItem.Add(tempBuff);
					}
				}
			}
			return buffItem;
		}

		/// <summary>
		/// 裝備穿刺出來可能會有的buff
		/// </summary>
		private void GetQuenchBuffs()
		{
			// Same merge as AddEffects, but it only fills the preview fields and leaves the item
			// unchanged. A material with an empty BuffAddition is silently ignored here.
			firstBuff = quenchItemEx.QuenchEffect.Count >= 1 ? quenchItemEx.QuenchEffect[0] : string.Empty;
			secondBuff = quenchItemEx.QuenchEffect.Count >= 2 ? quenchItemEx.QuenchEffect[1] : string.Empty;
			if (useBonus[0] != null)
			{
				NormalInventoryItem item1 = useBonus[0].Item as NormalInventoryItem;
				if (item1 != null && !item1.BuffAddition.IsNullOrEmpty())
				{
					firstBuff = item1.BuffAddition;
				}
			}
			if (useBonus[1] != null)
			{
				NormalInventoryItem item2 = useBonus[1].Item as NormalInventoryItem;
				if (item2 != null && !item2.BuffAddition.IsNullOrEmpty())
				{
					secondBuff = item2.BuffAddition;
				}
			}
		}

		/// <summary>
		/// Cached by ComputePrice for the UI and for the check in StartQuench.
		/// </summary>
		private int haveMoney = 0;
		private int costsMoney = 0;

		/// <summary>
		/// 計算淬鍊所需金額
		/// </summary>
		public void ComputePrice()
		{
			// The cost is the sum of the placed materials' SellPrice, with empty slots counting 0,
			// and the discount is applied after that. For example, 300 + 200 = 500, and with the
			// 80% title that becomes 400.
			haveMoney = Game.PlayData.Player.Data[CharacterProperty.Money].Value;
			costsMoney = 0;
			if (useBonus.HasData())
			{
				foreach (var item in useBonus)
				{
					costsMoney += item?.Item?.SellPrice ?? 0;
				}
			}
			costsMoney = PriceOff(costsMoney);
			UpdateMoney?.Invoke(haveMoney, costsMoney);
		}

		private int PriceOff(int value)
		{
			int discount = value;
			// The title ending in _80 is checked first and gives 20% off; the _90 title, giving
			// 10% off, is checked only without it, so the two never stack. For example, 250 with
			// the _90 title becomes 225.
			string achievement = $"{GameConfig.AchievementTitle}Area{101}_80";
			if (Game.Blackboard.GetEntry<int>(achievement) == 1)
			{
				discount = Mathf.RoundToInt(discount * 0.8f);
			}
			else
			{
				achievement = $"{GameConfig.AchievementTitle}Area{101}_90";
				if (Game.Blackboard.GetEntry<int>(achievement) == 1)
				{
					discount = Mathf.RoundToInt(discount * 0.9f);
				}
			}
			if (discount != value)
			{
				Logger.Log($"有打折喔：原價{value}  特價：{discount}");
			}
			return discount;
		}

		/// <summary>
		/// 淬鍊出來的裝備中是否有特定Buff
		/// </summary>
		/// <param name="buffId"></param>
		/// <param name="idx"></param>
		/// <returns></returns>
		public bool IsBuffExists(string buffId, int idx)
		{
			// Compares the hole at idx; a missing list or a hole past its end counts as no match.
			if (quenchItemEx.QuenchEffect == null)
			{
				return false;
			}
			if (quenchItemEx.QuenchEffect.Count <= idx)
			{
				return false;
			}
			return quenchItemEx.QuenchEffect[idx] == buffId;
		}

		/// <summary>
		/// 淬鍊出來的裝備中有該附加狀態 就取得該道具
		/// </summary>
		/// <param name="idx"></param>
		/// <returns></returns>
		public Sprite GetItemInHole(int idx)
		{
			// Finds the first Bonus_Forge item whose BuffAddition equals the hole's buff id and
			// returns its icon, or null if the hole is empty or no item matches.
			if (quenchItemEx.QuenchEffect == null || quenchItemEx.QuenchEffect.Count <= idx)
			{
				return null;
			}
			string buffStr = quenchItemEx.QuenchEffect[idx];
			if (buffStr.IsNullOrEmpty())
			{
				return null;
			}
			var searchItem = Game.Data.Get<NormalInventoryItem>()
				.Where(n => n.Value.BuffAddition.Equals(buffStr) && n.Value.Type == InventoryType.Bonus_Forge)
				.Select(n => n.Value).FirstOrDefault();
			if (searchItem == null)
			{
				return null;
			}
			return searchItem.Icon;
		}
	}
}
