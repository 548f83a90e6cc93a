/*
 * Compact character tab showing name, head sprite, HP and MP bars, and an AP figure, plus a
 * clicked marker that grows when shown and a hint image for new points. SetData redraws from one
 * character on each call and keeps no reference to it.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Fenratro.UI {
	class WgCharacterTag : UIWidget {
		[SerializeField] private Image clickedImage;
		[SerializeField] private Text NameText;
		[SerializeField] private Image HeadImage;
		[SerializeField] private Image NewPointHintImage;
		[SerializeField] private WgFilled HpFilled;
		[SerializeField] private WgFilled MpFilled;
		[SerializeField] private Text ApText;
		public void SetData(ICharacter data) {
			if (NameText != null) {
				NameText.text = data.SurName + data.Name;
			}

			if (HeadImage != null) {
				// Without a head sprite the image is disabled rather than left showing a previous
				// character's head.
				if (data.HeadSprite != null) {
					HeadImage.sprite = data.HeadSprite;
					HeadImage.enabled = true;
				} else {
					HeadImage.enabled = false;
				}
			}

			if (HpFilled != null) {
				HpFilled.SetValue(
					data.Data[CharacterProperty.HP].Value,
					data.Data[CharacterProperty.MaxHP].Value
					);
			}

			if (MpFilled != null) {
				MpFilled.SetValue(
					  data.Data[CharacterProperty.MP].Value,
					  data.Data[CharacterProperty.MaxMP].Value
					  );
			}

			if (ApText != null) {
				// AP here is the fm_ap_recover formula evaluated with the character's Level,
				// rounded to the nearest integer, with halves going to even, so 2.5 gives 2.
				float apValue = Game.Data
					.Get<FormulaItem>("fm_ap_recover")
					.Evaluate(("Level", data.Level));
				ApText.text = Mathf.RoundToInt(apValue).ToString();
			}

		}

		Sequence sequence;

		public void ShowClickedImage(bool show) {
			if (show) {
				if (sequence != null) {
					// Completing a running animation jumps it to its end and runs its OnComplete,
					// so the new sequence starts from full scale being reset below.
					sequence.Complete();
				}
				// The marker grows from half size to full size over 0.5 seconds.
				clickedImage.transform.localScale = Vector3.one * 0.5f;
				clickedImage.gameObject.SetActive(true);
				sequence = DOTween.Sequence();
				sequence.SetAutoKill()
					.OnComplete(() => {
						sequence = null;
					});
				Tweener punchScaleTween = clickedImage.transform.DOScale(1, 0.5f);
				sequence.Append(punchScaleTween);
				sequence.Play();
			} else {
				clickedImage.gameObject.SetActive(false);
			}

		}

		public void ShowNewPointHint(bool show) {
			NewPointHintImage.gameObject.SetActive(show);
		}
	}
}
