using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
	/// <summary>
	/// 日晷: 選時辰休息, 休息時一個時辰一個時辰地前進
	/// </summary>
	public class WgSundial : UIBlock
	{
		[SerializeField]
		private List<WgTimeCell> cells = new List<WgTimeCell>();

		[SerializeField]
		private float hourTime = 0.5f;

		public Action<int> updateNow;
		public Action<int> updateRest;
		public Action resetRest;
		public Action<WgTimeCell, int> onRestConfirm;
		public Action onRestCompleted;
		public Func<string, string> getStringTable;
		public Action onRestAnHour;

		protected override void Awake()
		{
			base.Awake();
			if (cells.Count == 0)
			{
				cells.AddRange(GetComponentsInChildren<WgTimeCell>());
			}
			for (int i = 0; i < cells.Count; i++)
			{
				var hour = i;
				var cell = cells[i];
				InputSelectable.SetInputButton(cell);
				cell.SelectEvent.AddListener(() => updateRest?.Invoke(hour));
				cell.DeselectEvent.AddListener(() => resetRest?.Invoke());
				cell.Confrim.DownEvent.AddListener(() => onRestConfirm?.Invoke(cell, hour));
			}
		}

		/// <summary>
		/// 標出現在的時辰
		/// </summary>
		public void DisplayNow(int now)
		{
			for (int i = 0; i < cells.Count; i++)
			{
				cells[i].SetHour(i == now ? SundialState.Now : SundialState.Normal, cells[i], i);
			}
		}

		public void PlayRestAnimation(WgTimeCell cell, int idx, int now, int rest)
		{
			StartCoroutine(RestAnimation(now, rest));
		}

		private IEnumerator RestAnimation(int now, int rest)
		{
			for (int hour = 1; hour <= rest; hour++)
			{
				yield return new WaitForSeconds(hourTime);
				updateNow?.Invoke(1);
				onRestAnHour?.Invoke();
				DisplayNow((now + hour) % 24);
			}
			resetRest?.Invoke();
			onRestCompleted?.Invoke();
		}
	}
}
