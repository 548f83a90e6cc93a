using System;
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Utility;

namespace Fenratro.Data
{
	/// <summary>
	/// 背包: 同一種道具疊成一格, 裝備各佔一格
	/// </summary>
	public class Inventory : EventBasedList<InventoryEx>, INotifyPropertyChanged
	{
		/// <summary>
		/// (道具 Id, 變動前數量, 變動後數量)
		/// </summary>
		public event Action<string, int, int> ItemCountChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		public Inventory()
		{
		}

		/// <summary>
		/// 由 (道具 Id, 數量) 建立
		/// </summary>
		public Inventory(Dictionary<string, int> items)
		{
			if (items == null)
				return;
			foreach (var pair in items)
				Add(new InventoryEx {ItemId = pair.Key, IsNew = false}, pair.Value);
		}

		public override void Add(InventoryEx item)
		{
			Add(item, item.Count);
		}

		/// <summary>
		/// 加入 count 個; 非裝備的道具疊到同一格
		/// </summary>
		public void Add(InventoryEx item, int count)
		{
			if (item == null || count <= 0)
				return;

			var stack = item.Item is EquipInventoryItem ? null : Find(i => i != null && i.ItemId == item.ItemId);
			if (stack != null)
			{
				int last = stack.Count;
				stack.Count += count;
				OnItemCountChanged(stack.ItemId, last, stack.Count);
				// the added part, as listeners of ItemAdded (quest item counts) expect
				OnItemAdded(new InventoryEx {ItemId = stack.ItemId, Count = count});
				return;
			}

			// a stack taken from another inventory stays that inventory's: this one gets its own
			if (Contains(item) || !(item.Item is EquipInventoryItem))
				item = item.Clone();
			item.Count = count;
			if (item.Item is EquipInventoryItem && string.IsNullOrEmpty(item.Id))
				item.Id = "InvNo" + Game.PlayData.NewInvenotyNo();
			base.Add(item);
			OnItemCountChanged(item.ItemId, 0, count);
		}

		/// <summary>
		/// 移除 count 個, 數量歸零時移除該格
		/// </summary>
		public void Remove(InventoryEx item, int count)
		{
			var stack = Find(i => i != null && i.IsTheSame(item)) ?? Find(i => i != null && i.ItemId == item?.ItemId);
			if (stack == null || count <= 0)
				return;

			int last = stack.Count;
			// a slot taken out whole keeps its count (an equipment piece going to a slot is still one piece)
			if (last - count <= 0)
				base.Remove(stack);
			else
			{
				stack.Count = last - count;
				OnItemRemoved(new InventoryEx {ItemId = stack.ItemId, Count = count});
			}
			OnItemCountChanged(stack.ItemId, last, Math.Max(0, last - count));
		}

		public override bool Remove(InventoryEx item)
		{
			var stack = Find(i => i != null && i.IsTheSame(item));
			if (stack == null)
				return false;
			Remove(stack, 1);
			return true;
		}

		private void OnItemCountChanged(string itemId, int last, int count)
		{
			ItemCountChanged?.Invoke(itemId, last, count);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count)));
		}

		public List<InventoryEx> FindAll(Predicate<InventoryEx> match)
		{
			var result = new List<InventoryEx>();
			foreach (var item in this)
			{
				if (match(item))
					result.Add(item);
			}
			return result;
		}

		public int RemoveAll(Predicate<InventoryEx> match)
		{
			var items = FindAll(match);
			foreach (var item in items)
				Remove(item, item.Count);
			return items.Count;
		}

		/// <summary>
		/// 這些格子的道具總數
		/// </summary>
		public int CheckCount(IEnumerable<InventoryEx> items)
		{
			int count = 0;
			foreach (var item in items)
			{
				if (item != null)
					count += item.Count;
			}
			return count;
		}
	}
}
