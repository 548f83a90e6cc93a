/*
 * Shows one character's entry in the play data's NormalBuffers table: the buffer item's icon,
 * name, a description filled with one property value, and the remaining count. Awake subscribes to
 * the table's ItemAdded and ValueChanged events and starts hidden, and OnDestroy removes both
 * handlers. SetCharacterId picks the key to track and redraws. Each handler re-runs it only when
 * the changed key equals that key.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI {
	public class WgCharacterNormal : UIWidget {
		[SerializeField] Image iconImage;
		[SerializeField] Text nameText;
		[SerializeField] Text descText;
		[SerializeField] Text timeText;
		string characterId;

		protected override void Awake() {
			var normalBuffers = Game.PlayData.NormalBuffers;
			normalBuffers.ItemAdded += NormalBuffers_ItemAdded;
			normalBuffers.ValueChanged += NormalBuffers_ValueChanged;
			Hide();
		}

		private void NormalBuffers_ValueChanged(string Id, (string Id, int remainingTimes, bool isNegative) arg2, (string Id, int remainingTimes, bool isNegative) arg3) {
			if (Id == characterId) SetCharacterId(Id);
		}

		protected override void OnDestroy() {
			var normalBuffers = Game.PlayData.NormalBuffers;
			normalBuffers.ItemAdded -= NormalBuffers_ItemAdded;
			normalBuffers.ValueChanged -= NormalBuffers_ValueChanged;
		}

		private void NormalBuffers_ItemAdded(string id, (string Id, int remainingTimes, bool isNegative) arg2) {
			if (id == characterId) SetCharacterId(id);
		}

		public void SetCharacterId(string id) {
			characterId = id;
			var playData = Game.PlayData;
			// With no entry for this id the widget hides, but the id is still stored, so a later
			// ItemAdded for it shows the widget.
			if (playData.NormalBuffers.ContainsKey(id) == false) {
				Hide();
				return;
			}

			var data = Game.Data;
			(string buffId, int remainingTimes, bool isNegative) = playData.NormalBuffers[id]; 
			var normalBufferItem = data.Get<NormalBufferItem>(buffId);
			iconImage.overrideSprite = normalBufferItem.Icon;

			// Uses the first property with a nonzero Value. When isNegative is set the value is
			// doubled, and the text shows its absolute value: for example, -5 becomes -10 and is
			// shown as 10.
			var value = normalBufferItem.Property.Where(x => x.Value != 0).FirstOrDefault().Value;

			value = isNegative? value * 2 : value;
			descText.text = string.Format(normalBufferItem.Description, Mathf.Abs(value));

			nameText.text = normalBufferItem.Name;

			string sTime = string.Empty;
			sTime = "剩下" + remainingTimes + "時";
			sTime = string.Format(data.GetString( "UITeamResidual"), remainingTimes);
			// The time label is optional; the format string comes from the UITeamResidual entry
			// and receives the remaining count.
			if (timeText) {
				timeText.text = sTime;
			}

			Show();
		}
	}
}
