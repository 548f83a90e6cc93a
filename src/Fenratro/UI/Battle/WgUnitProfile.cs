/*
 * Battle HUD profile for the current unit, showing its name, portrait, HP and MP bars with text,
 * action points, talent values and equipment durability icons. It does nothing by itself.
 * Assigning Controller subscribes its handlers to UIBattleController events, after unsubscribing
 * from the previous controller, and those events drive every update. UpdateUnit sets bars
 * directly, UpdateHp and UpdateMp tween them with DOTween, and BarAnimation starts or stops a
 * looping fade on a bar's fill.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
	public class WgUnitProfile : UIBlock
	{
		[SerializeField, Header("Controls")]
		private Text textUnitName;

		[SerializeField]
		private WgProgressBar barHealth;

		[SerializeField]
		private Text textHealth;

		[SerializeField]
		private WgProgressBar barMana;

		[SerializeField]
		private Text textMana;

		[SerializeField]
		private float doAnimationValue = 0.25f;

		/// <summary>
		/// Alpha that the looping fade in BarAnimation reaches on each swing.
		/// </summary>
		[SerializeField]
		private float animationValue = 0.25f;

		[SerializeField]
		private float animationTime = 0.3f;

		[SerializeField]
		private WgActionPointBar wgActionPoint;

		[SerializeField]
		private List<WgImageButton> wgTalentValues;
		private EnumArray<BattleProperty, WgImageButton> wgTalentValue;

		[SerializeField]
		private Image imagePortrait;

		[SerializeField]
		private WgTalentValueTip wgTalentValueTip;

		[SerializeField]
		private RectTransform panelEquip;

		[SerializeField]
		private AnimationCurve curve;

		[SerializeField]
		private List<Image> wgTalentImages;
		private EnumArray<BattleProperty, Image> wgTalentImage;

		private UIBattleController controller;

		internal UIBattleController Controller
		{
			get { return controller; }
			// Setting null unsubscribes but leaves the field pointing at the old controller;
			// repeat removals are harmless for C# events.
			set
			{
				RemoveEvent();
				if (value != null)
				{
					controller = value;
					controller.UpdateUnit += UpdateUnit;
					controller.UpdateAp += UpdateAp;
					controller.UpdateHp += UpdateHp;
					controller.UpdateMp += UpdateMp;
					controller.UpdateTalent += UpdateTalentValue;
					controller.BarAnimation += Controller_BarAnimation;
					controller.UpdateEquipDurability += UpdateEquipDurability;
				}
			}
		}

		private void RemoveEvent()
		{
			if (controller != null)
			{
				controller.UpdateUnit -= UpdateUnit;
				controller.UpdateAp -= UpdateAp;
				controller.UpdateHp -= UpdateHp;
				controller.UpdateMp -= UpdateMp;
				controller.UpdateTalent -= UpdateTalentValue;
				controller.BarAnimation -= Controller_BarAnimation;
				controller.UpdateEquipDurability -= UpdateEquipDurability;

			}
		}

		/// <summary>
		/// Filled in Awake from panelEquip children, keyed from EquipType 1 upward in child order.
		/// </summary>
		private Dictionary<EquipType, WgImageButton> wgEquip;

		private BattleUnit unit;

		[SerializeField]
		private WgTalentValues wgTalentValues2;

		/// <summary>
		/// Holds at most one looping fade per bar, or null when idle; Awake creates keys only for
		/// the mana and health bars.
		/// </summary>
		private Dictionary<WgProgressBar, Tween> tweenDictionary;

		/// <summary>
		/// Latest value tween, kept so UpdateUnit can finish it.
		/// </summary>
		private TweenerCore<float, float, FloatOptions> valueBar;

		protected override void OnDisable()
		{
			if (wgTalentValues2)
				wgTalentValues2.HideTip();
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			RemoveEvent();
		}

		protected override void Awake()
		{
			base.Awake();

			wgEquip = new Dictionary<EquipType, WgImageButton>();
			tweenDictionary = new Dictionary<WgProgressBar, Tween>
			{
				{barMana, null},
				{barHealth, null}
			};
			if (panelEquip)
			{
				var l = panelEquip.GetComponentsInChildren<WgImageButton>();
				for (int i = 0; i < l.Length; i++)
				{
					// Child 0 maps to EquipType 1, so child order must match the enum.
					EquipType type = (EquipType)(i + 1);
					wgEquip.Add(type, l[i]);
				}
			}
		}

		private void UpdateEquipDurability(EquipType type, float value, bool active)
		{
			// The curve maps durability to a factor rounded to 3 places. A factor of 0 or an
			// inactive flag hides the icon; otherwise the tint runs from yellow toward red, e.g.
			// 0.5 gives (1, 0.5, 0) at full alpha.
			float f = (float)System.Math.Round(curve.Evaluate(value), 3);
			wgEquip[type].gameObject.SetActive(active && f > 0);
			wgEquip[type].GetImage().color = Color.white * new Color(1, f, 0);
		}

		private void Controller_BarAnimation(BattleProperty arg1, bool arg2)
		{
			switch (arg1)
			{
				case BattleProperty.HP:
					BarAnimation(barHealth, arg2);
					break;
				case BattleProperty.MP:
					BarAnimation(barMana, arg2);
					break;
			}
		}

		private void UpdateBar(WgProgressBar bar, Action<float, float, float> valueChange, float value, float maxValue)
		{
			// Tweens from the bar's current value to value/maxValue over 0.2s. Each step passes
			// the fraction plus the raw values, so the text shows the final numbers while the bar
			// slides.
			valueBar = DOTween.To(() =>
			{
				return bar.value;
			}, (f) =>
			{
				valueChange?.Invoke(f, value, maxValue);
			}, value / maxValue, 0.2f);
		}

		void UpdateHp(float hp, float maxHp)
		{
			UpdateBar(barHealth, OnHealthChange, hp, maxHp);
		}

		private void UpdateMp(float mp, float maxMp)
		{
			UpdateBar(barMana, OnManaChange, mp, maxMp);
		}

		private void UpdateAp(int ap, int maxAp)
		{
			wgActionPoint.SetPoint(ap, maxAp);
		}

		private void SetText(string s)
		{
			textHealth.text = s;
		}

		private void UpdateUnit(BattleUnit _unit)
		{
			unit = _unit;

			// Completes a running value tween so it cannot overwrite the values set below.
			if (valueBar != null && valueBar.IsPlaying())
				valueBar.Kill(true);

			// While inactive, only the unit reference is stored.
			if (!gameObject.activeSelf)
				return;

			textUnitName.text = unit.Name;
			barHealth.value = (float)unit.HP / unit.MaxHP;
			SetText($"{unit.HP}/{unit.MaxHP}");
			barMana.value = (float)unit.MP / unit.MaxMP;
			textMana.text = $"{unit.MP}/{unit.MaxMP}";

			wgTalentValues2.UnitChange(unit);
			wgActionPoint.SetPoint(unit.AP, unit.MaxAP);
			imagePortrait.overrideSprite = unit.Portrait;
		}

		private void UpdateTalentValue(BattleProperty talent, float value)
		{
			wgTalentValues2.UpdateTalentValue(talent, value);
		}

		private void BarAnimation(WgProgressBar bar, bool isOpen)
		{
			if (isOpen)
			{
				// Returns early so a second open request does not stack a second fade; the loop
				// count -1 yoyos forever.
				if (tweenDictionary[bar] != null)
					return;
				tweenDictionary[bar] = bar.ImageFill.DOFade(animationValue, animationTime).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				if (tweenDictionary[bar] == null)
					return;
				// Stops without completing, so the fill keeps its current alpha.
				tweenDictionary[bar].Kill(false);
				tweenDictionary[bar] = null;
			}
		}

		private void OnHealthChange(float value, float hp, float maxHp)
		{
			barHealth.value = value;
			SetText($"{hp}/{maxHp}");
		}

		private void OnManaChange(float value, float mp, float maxMp)
		{
			barMana.value = value;
			textMana.text = $"{mp}/{maxMp}";
		}
	}
}
