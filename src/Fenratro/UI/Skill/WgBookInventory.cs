/*
 * Widget that shows itself through the base Show when handed character data.
 */
using UnityEngine;

using Fenratro;
using Fenratro.Data;

namespace Fenratro.UI.Skill
{
	public class WgBookInventory : UIWidget 
	{
        [SerializeField]
		private WgInventory inventory;

		public void Show(CharacterData data)
		{
			Show();
		}
	}
}
