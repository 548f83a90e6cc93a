/*
 * Draws three personality axes (moral, madness, and yin and yang), each a slider with a text label
 * and a highlight image at both ends. SetText fills the title and the six end labels. The three
 * setters then move each slider and light the end that the value leans toward.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
	public class WgCharacterPersonality : UIWidget {
		[SerializeField] private Text titleText;

		[SerializeField] private Text moralMinText;
		[SerializeField] private Image moralMinHighlight;
		[SerializeField] private Text moralMaxText;
		[SerializeField] private Image moralMaxHighlight;
		[SerializeField] private Slider moralSider;

		[SerializeField] private Text madnessMinText;
		[SerializeField] private Image madnessMinHighlight;
		[SerializeField] private Text madnessMaxText;
		[SerializeField] private Image madnessMaxHighlight;
		[SerializeField] private Slider madnessSlide;

		[SerializeField] private Text yinAndYangMinText;
		[SerializeField] private Image yinAndYangMinHighlight;
		[SerializeField] private Text yinAndYangMaxText;
		[SerializeField] private Image yinAndYangMaxHighlight;
		[SerializeField] private Slider yinAndYangSlide;


		protected override void Awake() {
			base.Awake();
		}

		public void SetText(string title, string moralMin, string moralMax, string madnessMin, string madnessMax, string yinAndYangMin, string yinAndYangMax) {
			titleText.text = title;
			moralMinText.text = moralMin;
			moralMaxText.text = moralMax;
			madnessMinText.text = madnessMin;
			madnessMaxText.text = madnessMax;
			yinAndYangMinText.text = yinAndYangMin;
			yinAndYangMaxText.text = yinAndYangMax;
		}

		/// <summary>
		/// A negative value lights the min end, a positive one the max end, and zero lights
		/// neither; -3 moves the slider to -3 and shows only the min highlight. Slider clamps
		/// values outside its configured range.
		/// </summary>
		public void SetMoral(int moralValue) {
			moralSider.value = moralValue;
			moralMinHighlight.gameObject.SetActive(moralValue < 0);
			moralMaxHighlight.gameObject.SetActive(moralValue > 0);
		}

		public void SetMadness(int madnessValue) {
			madnessSlide.value = madnessValue;
			madnessMinHighlight.gameObject.SetActive(madnessValue < 0);
			madnessMaxHighlight.gameObject.SetActive(madnessValue > 0);
		}

		public void SetYinAndYang(int yinAndYangValue) {
			yinAndYangSlide.value = yinAndYangValue;
			yinAndYangMinHighlight.gameObject.SetActive(yinAndYangValue < 0);
			yinAndYangMaxHighlight.gameObject.SetActive(yinAndYangValue > 0);
		}
	}
}
