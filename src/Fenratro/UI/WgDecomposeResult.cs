/*
 * A confirmation popup that shows a title and one cell per decomposed item with its count, and
 * raises onClose when the confirm button is pressed.
 */
using System;
using System.Collections.Generic;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgDecomposeResult : WgPropertyTip
	{
        [SerializeField] private Text title;
		[SerializeField] private WgButton btnConfirm;
		public Action onClose;

		protected override void Start()
		{
			base.Start();

			btnConfirm.Confrim.DownEvent.AddListener(()=>OnComfirmClick());
		}

		public override void UpdtaeView(params object[] data)
		{
			base.UpdtaeView(data);
            if (title != null)
            {
                // data[0] is used as the title only when it is a string.
                if (data[0] is string str)
                title.text = str;
            }

			

			if (data.Length >= 2)
			{
				if (data[1] is Dictionary<InventoryEx, int> dic)
				{
					if (dic != null && dic.Count > 0)
					{
						foreach (var item in dic)
						{
							// Each entry supplies the item's icon, its name and a count label; a
							// value of 3, for example, shows as "x3".
							SetCell(item.Key.Item.Icon, item.Key.Item.Name, "x" + item.Value.ToString());
						}
					}
				}
			}

			// Runs whether or not any cells were set, including when the dictionary is empty or
			// missing.
			DisableCell();

		}
		

		private void OnComfirmClick()
		{
			onClose?.Invoke();
		}
	}
}
