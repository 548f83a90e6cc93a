using System;
using System.Collections.Generic;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	/// <summary>
	/// 格子列表: 依totalCount建立格子, 由OnUpdateCell填入內容
	/// </summary>
	public class UILoopScrollRect : ScrollRect
	{
		[SerializeField]
		private UIScrollCellBase cellPrefab;

		[SerializeField]
		private int onePageCount = 1;

		[SerializeField]
		private int oneLineCount = 1;

		private readonly List<UIScrollCellBase> cells = new List<UIScrollCellBase>();
		private UIInputSelectable inputSelectable;
		private int currentIndex;

		public int totalCount;

		public Action<UIScrollCellBase, int> OnUpdateCell;
		public Action<UIScrollCellBase, int> OnSelectCell;
		public Action OnDeselectCell;
		public Action<int> OnClickCell;
		public Action OnCellCountChange;
		public Action<int> OnBeginDragCell;
		public Action<int> OnDragCell;
		public Action<int> OnEndDragCell;

		public int OnePageCount => onePageCount;

		public int OneLineCount => oneLineCount;

		public UIInputSelectable InputSelectable
		{
			get
			{
				if (inputSelectable == null)
				{
					inputSelectable = GetComponent<UIInputSelectable>();
					if (inputSelectable == null) inputSelectable = gameObject.AddComponent<UIInputSelectable>();
				}
				return inputSelectable;
			}
		}

		public int CurrentIndex
		{
			get { return currentIndex; }
			set
			{
				currentIndex = value;
				int slot = cells.Count > 0 ? value - IndexOf(cells[0]) : value;
				if (slot >= 0 && slot < cells.Count)
				{
					InputSelectable.SetCurrent(cells[slot].gameObject);
				}
			}
		}

		/// <summary>
		/// 重新建立格子, 從offset開始
		/// </summary>
		public void RefillCells(int offset = 0)
		{
			var parent = content != null ? content : transform;
			int count = Mathf.Max(0, totalCount - offset);
			while (cells.Count > count)
			{
				var cell = cells[cells.Count - 1];
				cells.RemoveAt(cells.Count - 1);
				cell.ScrollCellReturn();
				Destroy(cell.gameObject);
			}
			while (cells.Count < count)
			{
				cells.Add(CreateCell(parent, cells.Count));
			}
			for (int i = 0; i < cells.Count; i++)
			{
				cells[i].name = (offset + i).ToString();
				OnUpdateCell?.Invoke(cells[i], offset + i);
			}
			OnCellCountChange?.Invoke();
		}

		public void RefreshCells()
		{
			RefillCells(cells.Count > 0 ? int.Parse(cells[0].name) : 0);
		}

		/// <summary>
		/// 依選到的格子移動捲軸
		/// </summary>
		public void SetScrollBar(int index, int pageCount, int count, bool up, Scrollbar scrollbar)
		{
			if (scrollbar == null || count <= pageCount)
			{
				return;
			}
			int first = up ? index : index - pageCount + 1;
			scrollbar.value = 1f - Mathf.Clamp01((float)first / (count - pageCount));
		}

		private UIScrollCellBase CreateCell(Transform parent, int slot)
		{
			UIScrollCellBase cell;
			if (cellPrefab != null)
			{
				cell = Instantiate(cellPrefab, parent);
			}
			else
			{
				var go = new GameObject();
				go.transform.SetParent(parent, false);
				cell = go.AddComponent<UIScrollCellBase>();
			}
			cell.gameObject.SetActive(true);
			cell.Confrim.DownEvent.AddListener(() => OnClickCell?.Invoke(IndexOf(cell)));
			cell.SelectEvent.AddListener(() => OnSelectCell?.Invoke(cell, currentIndex = IndexOf(cell)));
			cell.DeselectEvent.AddListener(() => OnDeselectCell?.Invoke());
			cell.BeginDragEvent.AddListener(() => OnBeginDragCell?.Invoke(IndexOf(cell)));
			cell.DragEvent.AddListener(() => OnDragCell?.Invoke(IndexOf(cell)));
			InputSelectable.SetInputButton(cell);
			return cell;
		}

		private int IndexOf(UIScrollCellBase cell)
		{
			return int.Parse(cell.name);
		}
	}
}
