/*
 * Shows a detail panel for one battle unit: portrait, name, nickname, level, HP/MP/AP, four
 * equipment slots, a counter-attack skill button, talent markers, battle property cells, a skill
 * scroll list, buffs and a portrait voice line. Awake reads localized labels from Game.Data, wires
 * the scroll to a WgUnitSkillController and instantiates the property cells, and Start then hides
 * the panel. SetUnit is called for each unit to display. It shows the panel, removes listeners
 * left by the previous call, then refills every widget and adds new listeners that capture the new
 * unit. OnDisable closes every tip, and OnDestroy detaches the exit listener.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data;
using Fenratro.Battle;
using Fenratro.Utility;
using Fenratro.UI.Skill;
using Fenratro.Flow;

namespace Fenratro.UI.Battle
{
	/// <summary>
	/// 戰鬥單位資訊
	/// </summary>
	public class WgUnitInformation : UIBlock
	{
		/// <summary>
		/// 無裝備時的文字
		/// </summary>
		private string none = string.Empty;

		/// <summary>
		/// 副手裝備文字
		/// </summary>
		private string minorWeapon = string.Empty;

		/// <summary>
		/// Fallback portrait used by SetUnit when the unit has no portrait of its own.
		/// </summary>
		[SerializeField, Header("基本資訊")]
		private Sprite defSprite;

		[SerializeField]
		private Image imagePortrait;

		[SerializeField, DisplayName("單位等級")]
		private WgTipCell wgLevel;

		[SerializeField, DisplayName("單位名稱")]
		private Text textName;

		[SerializeField, DisplayName("單位稱號")]
		private Text textNickName;

		[SerializeField, DisplayName("血量")]
		private WgTipCell wgHP;

		[SerializeField, DisplayName("內力")]
		private WgTipCell wgMP;

		[SerializeField, DisplayName("AP")]
		private WgTipCell wgAP;

		[SerializeField, DisplayName("主手武器"), Header("裝備物品"), Space]
		private WgMainTabButtons wgEquipMajorWeapon;

		[SerializeField, DisplayName("副手物品")]
		private WgMainTabButtons wgEquipMinorWeapon;

		[SerializeField, DisplayName("貼身護具")]
		private WgMainTabButtons wgEquipCloth;

		[SerializeField, DisplayName("飾品")]
		private WgMainTabButtons wgEquipJewelry;

		[SerializeField, DisplayName("反擊"), Space]
		private WgImageButton wgCAButton;

		[SerializeField]
		private WgSkillTreeTip wgSkillTreeTip;

		[SerializeField, DisplayName("負面父親"), Space]
		private RectTransform panelDebuffer;

		[SerializeField, DisplayName("負面物件")]
		private WgDebufferSlider wgDebuffer;

		[SerializeField, DisplayName("狀態"), Space]
		private WgBuffers wgBuffers;

		[SerializeField]
		private WgBufferTip wgBufferTip;

		[SerializeField]
		private WgButton wgExit;

		/// <summary>
		/// Handed to wgBuffers as its sprite list in Awake.
		/// </summary>
		[SerializeField]
		private List<Sprite> debufferIcons;

		/// <summary>
		/// 退出按鈕事件
		/// </summary>
		public Action ExitAction;

		#region Equip

		[SerializeField]
		private WgInventoryTip inventoryTip;

		#endregion

		#region Talent

		[SerializeField, Space, DisplayName("感悟")]
		private WgTalentValues wgTalentValues;

		[SerializeField]
		private Text talentTitle;

		[SerializeField]
		private List<Text> talentName;

		[SerializeField]
		private List<GameObject> talentOn;

		/// <summary>
		/// Maps each TalentType to its marker object by list position; SetUnit skips talents
		/// entirely while it is empty.
		/// </summary>
		private EnumArray<TalentType, GameObject> talentOns;

		#endregion

		#region Property

		[SerializeField, DisplayName("屬性"), Space]
		private WgTipCell propPrefab;

		[SerializeField]
		private Text propTitle;

		/// <summary>
		/// Number of property cells created in Awake; ids run consecutively from 301, so 10 gives
		/// properties 301 through 310.
		/// </summary>
		[SerializeField]
		private int objectCount = 10;

		[SerializeField]
		private Transform propParent;

		/// <summary>
		/// Awake appends each created cell's label, so entries set in the inspector stay ahead of
		/// them.
		/// </summary>
		[SerializeField]
		private List<string> textPropNames;

		private EnumArray<BattleProperty, WgTipCell> wgProps;

		#endregion

		#region Skill Scroll

		[SerializeField, DisplayName("技能"), Space]
		private UILoopVerticalScrollRect scroll;

		[SerializeField]
		private Text title;

		/// <summary>
		/// Stays null when no scroll is assigned, which is why SetUnit calls it with the
		/// null-conditional.
		/// </summary>
		private WgBattleSkillController skillController;

		#endregion

		protected override void Awake()
		{
			base.Awake();

			var data = Game.Data;
			if (wgLevel)
				wgLevel.Text_1 = data.GetString("UITeamLevelLabel");
			if (wgAP)
				wgAP.Text_1 = data.GetString("BattleInfoApRecovery");
			// With the null-conditional, a missing string entry leaves the field null instead of
			// throwing.
			none = data.Get<StringTableItem>("NoEquip")?.StringValue;
			minorWeapon = data.Get<StringTableItem>("MinorWeapon")?.StringValue;

			if (wgExit)
				wgExit.Confrim.UpEvent.AddListener(() => { ExitAction?.Invoke(); });
			// Deselecting an equipment slot closes the item tip; this is only wired when
			// inventoryTip exists.
			void AddDeslect(WgMainTabButtons button)
			{
				if (button)
					button.DeselectEvent.AddListener(() => { inventoryTip.Hide(); });
			}

			if (wgBuffers)
			{
				wgBuffers.Data = data;
				wgBuffers.spriteList = debufferIcons;
			}

			if (wgCAButton)
			{
				wgCAButton.GetComponentInChildren<Text>().text = data.GetString("BattleInfoCountAttackSkill");
				// The counter-attack button starts hidden.
				wgCAButton.gameObject.SetActive(false);
			}

			talentOns = new EnumArray<TalentType, GameObject>();
			// The index is cast to TalentType, so list order must follow the enum, and talentOn
			// needs at least as many entries as talentName.
			if (talentName.HasData() && talentOn.HasData())
			{
				for (int i = 0; i < talentName.Count; i++)
				{
					TalentType type = (TalentType)i;
					talentName[i].text = data.GetString($"TalentType{i}");
					talentOn[i].SetActive(false);
					talentOns.Add(type, talentOn[i]);
				}
			}

			if (scroll)
			{
				// Created without a model; SetUnit supplies the unit through ChangeModel, and the
				// controller drives the scroll through UpdateView and RefreshNavigation.
				skillController = new WgUnitSkillController(null);
				skillController.RefreshNavigation += RefreshNavigation;
				skillController.UpdateView += UpdateView;
				scroll.OnUpdateCell += skillController.UpdateCell;
				scroll.OnClickCell += skillController.ClickCell;
				scroll.OnBeginDragCell += skillController.OnBeginDragItem;
				scroll.OnDragCell += skillController.OnDragItem;
				scroll.OnEndDragCell += skillController.OnEndDragItem;
				scroll.OnSelectCell += skillController.OnSelectCell;
				scroll.OnDeselectCell += skillController.OnDeselect;
				if (title)
					title.text = skillController.TitleName;

				if (wgSkillTreeTip)
				{
					// Selecting a skill cell opens the skill tree tip, and deselecting it closes
					// the tip.
					skillController.OnSelectEvent += wgSkillTreeTip.ShowTip;
					skillController.OnDeselectEvent += wgSkillTreeTip.Hide;
				}
			}

			if (inventoryTip)
			{
				AddDeslect(wgEquipMajorWeapon);
				AddDeslect(wgEquipMinorWeapon);
				AddDeslect(wgEquipCloth);
				AddDeslect(wgEquipJewelry);
			}

			wgProps = new EnumArray<BattleProperty, WgTipCell>();
			if (propTitle)
			{
				propTitle.text = data.GetString("UISkillPropertyTitle");
				if (propPrefab && propParent)
				{
					// 第一個屬性編號
					int index = 301;
					for (int i = 0; i < objectCount; i++)
					{
						var item = Instantiate(propPrefab.gameObject, propParent).GetComponent<WgTipCell>();
						item.gameObject.SetActive(true);
						int key = index + i;
						BattleProperty property = (BattleProperty)key;
						string text = data.GetString($"CharacterProperty{key}");
						item.name = i.ToString();
						item.Text_1 = text;
						textPropNames.Add(text);

						// Value text stays blank until SetUnit writes the unit's property value.
						item.Text_2 = string.Empty;
						wgProps.Add(property, item);
					}
				}
			}
		}

		private void RefreshNavigation()
		{
			if (InputSelectable)
				InputSelectable.ResetInputNavations();
		}

		private void UpdateView(int count)
		{
			// Resets the item count and rebuilds cells from the first one, so the list restarts at
			// the top.
			scroll.totalCount = count;
			scroll.RefillCells(0);
		}

		protected override void Start()
		{
			base.Start();
			// The panel starts closed until SetUnit opens it.
			Hide();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (inventoryTip)
				inventoryTip.Hide();
			if (wgSkillTreeTip)
				wgSkillTreeTip.Hide();
			if (wgTalentValues)
				wgTalentValues.HideTip();
		}

		protected override void OnDestroy()
		{
			if (wgExit)
				wgExit.Confrim.UpEvent.RemoveAllListeners();
			base.OnDestroy();
		}

		/// <summary>
		/// 移除裝備按鈕事件
		/// </summary>
		/// <param name="button"></param>
		private void EquipRemoveEvent(WgMainTabButtons button)
		{
			if (button)
			{
				button.SelectEvent.RemoveAllListeners();
			}
		}

		public void SetUnit(BattleUnit unit)
		{
			Show();

			if (wgTalentValues)
				wgTalentValues.UnitChange(unit);

			if (wgCAButton)
			{
				// Drops the previous unit's counter-attack tip listener before a new one may be
				// added.
				wgCAButton.SelectEvent.RemoveAllListeners();
			}

			if (inventoryTip)
			{
				EquipRemoveEvent(wgEquipMajorWeapon);
				EquipRemoveEvent(wgEquipMinorWeapon);
				EquipRemoveEvent(wgEquipCloth);
				EquipRemoveEvent(wgEquipJewelry);

			}

			if (wgBufferTip && wgBuffers)
			{
				// Removing before adding keeps exactly one subscription per handler, however many
				// times SetUnit runs.
				wgBuffers.UpdateTip -= wgBufferTip.ShowTip;
				wgBuffers.HideTip -= wgBufferTip.Hide;
				wgBuffers.UpdateTip += wgBufferTip.ShowTip;
				wgBuffers.HideTip += wgBufferTip.Hide;
			}

			if (imagePortrait)
			{
				imagePortrait.overrideSprite = unit.Portrait ?? defSprite;
			}
			if (textName)
			{
				textName.text = unit.Name;
			}
			if (textNickName)
			{
				textNickName.text = unit.Character.Nickname != null ? unit.Character.Nickname.Name : String.Empty;
			}
			if (wgLevel)
			{
				wgLevel.Text_2 = unit.Level.ToString();
			}
			if (wgHP)
			{
				wgHP.Text_1 = unit.HP.ToString();
				wgHP.Text_2 = unit.MaxHP.ToString();
				// HP under a tenth of max turns the current value red; for example, MaxHP 200 and
				// HP 19 gives 19 < 20.
				if (unit.HP < unit.MaxHP * 0.1f)
					wgHP.Color_1 = Color.red;
			}
			if (wgMP)
			{
				wgMP.Text_1 = unit.MP.ToString();
				wgMP.Text_2 = unit.MaxMP.ToString();
			}
			if (wgAP)
			{
				wgAP.Text_2 = unit.APRecovery.ToString();
			}

			// The hint shows the item name, or the none text when the slot is empty; a tip
			// listener is added only when the slot holds an item, and it reads the slot again at
			// click time.
			void SetEquip(EquipType equipType, WgMainTabButtons button)
			{
				if (button)
				{
					button.SetHint(unit[equipType] != null ? unit[equipType].Item?.Name : none);
					if (inventoryTip)
					{
						if (unit[equipType] != null && unit[equipType].Item != null)
						{
							button.SelectEvent.AddListener(() =>
							{
								inventoryTip.ShowTip(button.GetComponent<RectTransform>(), unit[equipType]);
							});
						}
					}
				}
			}

			SetEquip(EquipType.MajorWeapon, wgEquipMajorWeapon);
			SetEquip(EquipType.MinorWeapon, wgEquipMinorWeapon);
			SetEquip(EquipType.Cloth, wgEquipCloth);
			SetEquip(EquipType.Jewelry, wgEquipJewelry);

			if (wgCAButton)
			{
				if (unit.CounterAttackSkill != null)
				{
					wgCAButton.SetImage(unit.CounterAttackSkill.Icon);
					// 增加顯示技能
					if (wgSkillTreeTip)
					{
						wgCAButton.SelectEvent.AddListener(() =>
						{
							wgSkillTreeTip.ShowTip(wgCAButton.GetComponent<RectTransform>(), unit.CounterAttackSkill, Data.Graph.eSkillNodeType.Clicked);
						});
					}
				}
				else
					wgCAButton.SetImage(null);
			}
			if (talentOns.Count > 0)
			{
				// Walks TalentType from Fast up to integer value 5, so each of those types must
				// have been added to talentOns in Awake.
				for (TalentType i = TalentType.Fast; (int)i <= 5; i++)
				{
					talentOns[i].gameObject.SetActive(unit.Character.TalentData.GetNodeCount(i) > 0);
				}
			}

			skillController?.ChangeModel(unit);

			if (wgProps.Count > 0)
			{
				// The indexer reads the unit's current value for each property that has a cell.
				foreach (var p in wgProps)
				{
					if (wgProps[p.Key] != null)
						wgProps[p.Key].Text_2 = unit[p.Key].ToString();
				}
			}

			if (wgBuffers)
			{
				wgBuffers.SetUnit(unit);
			}

			// 有播放語音就播放
			var audio = gameObject.AddComponentIfNotExist<AudioSource>();
			if (audio && unit.Voices.Portrait.HasData())
			{
				string s = unit.Voices.Portrait.Random();
				if (!s.IsNullOrEmpty())
				{
					string path = string.Format(GameConfig.TalkAudioPath, s);
					AudioClip clip = Game.Resource.Load<AudioClip>(path);
					if (clip)
					{
						audio.PlayOneShot(clip);
					}
				}
			}
		}
	}
}
