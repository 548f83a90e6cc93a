/*
 * Panel for one character's equipped skill book, with a skill-experience distribution slider and
 * two skill buttons: one for neigong, one for counter skills. Assigning Model subscribes to the
 * character's equipment and property changes and redraws everything through UpdateView. Later book
 * swaps arrive through Equip_ValueChanged, and neigong swaps arrive through Model_PropertyChanged.
 * Button presses are only forwarded as events; other code decides what to change. The slider and
 * Game.PlayData.SkillExpDistributionRate are kept in step by rate = (value + 1) * 0.25 and its
 * inverse, so slider positions 0, 1 and 2 map to rates 0.25, 0.5 and 0.75.
 */
using System.ComponentModel;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Sprite = UnityEngine.Sprite;
using Fenratro.Data;

namespace Fenratro.UI.Skill
{
	public class WgChangeBook : UIBlock 
	{
		[SerializeField]
		private Text txtExpert;
		[SerializeField]
		private Text txtBookName;

		[SerializeField]
		private WgImageButton btnBook;
		[SerializeField]
		private WgInputSlider sliderDistribute;
		[SerializeField]
		private Image imgDistribute;

		[SerializeField]
		private WgSkillSelectButton btnCounterSkill;
		[SerializeField]
		private WgSkillSelectButton btnNeigongSkill;

		private StringTableController StringTable;

		/// <summary>
		/// Raised with the equipped book's SkillTreeItem, or with null when BookIni resets the book
		/// display.
		/// </summary>
		public event Action<SkillTreeItem> OnBookChangeed;
		/// <summary>
		/// Raised with the number of active nodes in the character's skill tree after a book is
		/// shown.
		/// </summary>
		public event Action<int> OnBookChanged;

		public event Action OnBookClicked;
		public event Action OnChangeNeigong;
		public event Action OnChangeCounterSkill;
		public event Action OnCancelNeigong;
		public event Action OnCancelCounterSkill;

		public Character Model
		{
			get
			{ return model; }
			// The old model is detached before the new one is stored. UpdateView runs even for
			// null, which resets the book display.
			set
			{
				// When a previous model exists, this also drops every OnBookChangeed and
				// OnBookChanged subscriber, so listeners must be attached after Model is assigned.
				RemoveListener();
				model = value;
				if (model != null)
				{
					model.Equip.ValueChanged += Equip_ValueChanged;
					model.PropertyChanged += Model_PropertyChanged;
				}
				UpdateView();
			}
		}

		private Character model;

		/// <summary>
		/// Returns null when nothing is selected or when the selected object has no WgInputSlider
		/// component.
		/// </summary>
		public WgInputSlider CurrentSlider
		{
			get
			{
				if (InputSelectable.Current == null)
				{
					return null;
				}
				return InputSelectable.Current.GetComponent<WgInputSlider> ();
			}
		}

		protected override void Awake()
		{
			base.Awake ();
			StringTable = new StringTableController ();

			// Each button only re-raises a public event, so the panel itself changes no data on a
			// press.
			btnBook.Confrim.DownEvent.AddListener (() => 
			{
				OnBookClicked?.Invoke ();
			});

			btnNeigongSkill.Confrim.DownEvent.AddListener(()=>
			{
				OnChangeNeigong?.Invoke ();
			});
			btnCounterSkill.Confrim.DownEvent.AddListener(() =>
			{
				OnChangeCounterSkill?.Invoke();
			});

			btnNeigongSkill.Cancel.DownEvent.AddListener (() =>
			{
				OnCancelNeigong?.Invoke ();
			});
			btnCounterSkill.Cancel.DownEvent.AddListener(() =>
			{
				OnCancelCounterSkill?.Invoke ();
			});

			// Selecting the slider shows the distribution tip image, and deselecting it hides the
			// image again.
			sliderDistribute.onValueChanged += OnDistributeValueChanged;

			sliderDistribute.onSelect += (RectTransform transform) =>
			{
				ShowDistributeTip (transform, true);
			};

			sliderDistribute.onDeselect += () =>
			{
				ShowDistributeTip (null, false);
			};
		}

		/// <summary>
		/// Does nothing when no model is set, so the book events survive until a model has been
		/// assigned once.
		/// </summary>
		private void RemoveListener()
		{
			if (model != null)
			{
				OnBookChangeed = null;
				OnBookChanged = null;

				model.Equip.ValueChanged -= Equip_ValueChanged;
				model.PropertyChanged -= Model_PropertyChanged;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy ();
			RemoveListener();
			btnBook.Confrim.DownEvent.RemoveListener(() =>
			{
				OnBookClicked?.Invoke ();
			});

			btnNeigongSkill.Confrim.DownEvent.RemoveListener(() =>
			{
				OnChangeNeigong?.Invoke ();
			});
			btnCounterSkill.Confrim.DownEvent.RemoveListener(() =>
			{
				OnChangeCounterSkill?.Invoke();
			});

			btnNeigongSkill.Cancel.DownEvent.RemoveListener(() =>
			{
				OnCancelNeigong?.Invoke ();
			});
			btnCounterSkill.Cancel.DownEvent.RemoveListener(() =>
			{
				OnCancelCounterSkill?.Invoke ();
			});

			sliderDistribute.onValueChanged -= OnDistributeValueChanged;

			sliderDistribute.onSelect -= (RectTransform transform) =>
			{
				ShowDistributeTip (transform, true);
			};

			sliderDistribute.onDeselect -= () =>
			{
				ShowDistributeTip (null, false);
			};
		}

		public void UpdateView()
		{
			EquipType type = EquipType.Book;
			// With no model, only the book area is reset; the slider and skill buttons keep their
			// last state.
			if (Model == null)
			{
				BookIni ();
				return;
			}
			// Reuses the equipment change handler to draw whatever currently sits in the Book
			// slot.
			Equip_ValueChanged (type, Model.Equip[type]);

			// Inverse of the mapping in OnDistributeValueChanged: for example, a stored rate of
			// 0.5 gives 0.5 / 0.25 - 1 = 1.
			float v = (Game.PlayData.SkillExpDistributionRate / 0.25f) - 1;
			sliderDistribute.Value = v;
			// Called directly to refresh the subtitle; this also writes the same rate back to
			// PlayData.
			OnDistributeValueChanged(v);
			// The slider is only visible when the character's Id equals the player tag.
			sliderDistribute.gameObject.SetActive(this.model.Id.Equals(GameConfig.PlayerTag));
#region 內功
			{
				string property309 = StringTable.GetValue("CharacterProperty309");

				var icon = Model?.CurrentNeiGong?.FirstSkill?.Icon;
				// If any link in the chain is missing, the icon is null and the colour falls back
				// to clear.
				var yinYangColor = Model?.CurrentNeiGong?.FirstSkill?.YinYangColor ?? Color.clear;
				SetNeigong(icon, property309, yinYangColor);
			}
#endregion

#region 招式
			{
				string property199 = StringTable.GetValue("CharacterProperty199");
				// Counter skills are stored per character Id as a node Id; with no entry the
				// button shows only its label.
				if (Game.PlayData.SkillCounter.ContainsKey(Model.Id))
				{
					string skillId = Game.PlayData.SkillCounter[Model.Id];
					SkillNodeItem sni = Game.Data.Get<SkillNodeItem>(skillId);
					var icon = sni?.Icon;
					var yinYangColor = sni?.YinYangColor ?? Color.clear;
					SetCounterSkill(icon, property199, yinYangColor);
				}
				else
				{
					SetCounterSkill(null, property199, Color.clear);
				}
			}
#endregion
			// Input navigation is rebuilt after the buttons change.
			InputSelectable.ResetInputNavations ();

		}

		private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to CurrentNeiGongID repaints the neigong button; all other property
			// changes are ignored.
			if (e.PropertyName == "CurrentNeiGongID")
			{
				string property309 = StringTable.GetValue("CharacterProperty309");
				var icon = Model?.CurrentNeiGong?.FirstSkill?.Icon;
				var yinYangColor = Model.CurrentNeiGong?.FirstSkill?.YinYangColor ?? Color.clear;
				SetNeigong (icon, property309, yinYangColor);
			}
		}

		private void Equip_ValueChanged(EquipType arg1, InventoryEx equip)
		{
			// The handler is shared by all equipment slots, so only the Book slot is handled.
			if (arg1 != EquipType.Book)
			{
				return;
			}

			if (equip == null || Model == null)
			{
				BookIni ();
				return;
			}

			Sprite icon = equip.Item.Icon;
			SetBookImage (icon, equip.Item.Name);
			float currentExp = Model.LearningSkillNode?.CurrentExp ?? 0;
			float maxExp = Model.LearningSkillNode?.MaxExp ?? 0;
			SkillTreeItem sti = Game.Data.Get<SkillTreeItem> (equip.ItemId);
			//装备完武功书会显示精通情况
			bool isExpert = IsSkillBookExpert (sti);
			SetExpertText (isExpert);
			OnBookChangeed?.Invoke (sti);
			
			//設置已經突破的數量 裝備書本後顯示突破了幾個技能點
			int? Isarive = Model.SkillTree?.CurrentActiveCount();
			OnBookChanged?.Invoke (Isarive.Value);
		}

		public void SetExpertText(bool isExpert)
		{
			// Not being expert clears the hint. A missing txtExpert reference is tolerated.
			string hint = string.Empty;
			if (isExpert)
			{
				hint = StringTable ["UISkillBookExpert"];
			}
			if (txtExpert != null)
			{
				txtExpert.text = hint;
			}
		}

		private void SetBookImage(Sprite sprite, string name)
		{
			btnBook.SetImage (sprite);
			// An empty name falls back to the literal "NoEquip"; the text is only assigned when it
			// actually differs.
			if (string.IsNullOrEmpty (name))
			{
				name = "NoEquip";
			}
			if (txtBookName.text != name)
			{
				txtBookName.text = name;
			}
		}

		/// <summary>
		/// Restores the default button sprite and the "NoBook" label, clears the expert hint and
		/// tells listeners there is no book.
		/// </summary>
		private void BookIni(bool isExpert = false)
		{
			var sprite = Game.Resource.Load<Sprite> ("UI/Sprite/SkillTree/Btn_skill_01.png");
			string bookName = StringTable ["NoBook"];
			SetBookImage (sprite, bookName);
			SetExpertText (false);
			OnBookChangeed?.Invoke(null);
		}

		private void OnDistributeValueChanged(float value)
		{
			string hint = string.Empty;
			TextAnchor anchor = TextAnchor.MiddleCenter;
			// The switch compares the float exactly, so only 0, 1 and 2 get a hint. Any other
			// value leaves the subtitle empty and centred.
			switch (value)
			{
				case 0:
					hint = StringTable ["UIGraphicsSettingVegetationPackageLow"];
					anchor = TextAnchor.LowerCenter;
					break;
				case 1:
					hint = StringTable ["UIGraphicsSettingVegetationPackageMid"];
					anchor = TextAnchor.MiddleCenter;
					break;
				case 2:
					hint = StringTable ["UIGraphicsSettingVegetationPackageHigh"];
					anchor = TextAnchor.UpperCenter;
					break;
			}
			sliderDistribute.SetSubTitle (hint);
			sliderDistribute.SubTitle.alignment = anchor;

			// Example: value 2 gives (2 + 1) * 0.25 = 0.75.
			float result = (value + 1) * 0.25f;
			Game.PlayData.SkillExpDistributionRate = result;
		}

		private void ShowDistributeTip(RectTransform trnasform, bool active)
		{
			imgDistribute.gameObject.SetActive (active);
		}


		private bool IsSkillBookExpert(SkillTreeItem skillTreeItem)
		{
			// Expert means the number of clicked nodes equals the number of nodes in the tree. For
			// example, a tree with 5 nodes and 5 clicked gives true.
			int skillCount = skillTreeItem.GetNodes ().Count ();
			return model.SkillTree [skillTreeItem.Id].ClickedNodes.Count == skillCount;
		}

		public void SetNeigong(Sprite icon, string text, Color yinAndYangColor)
		{
			btnNeigongSkill.SetImage (icon, text);
			btnNeigongSkill.SetYinAndYang(yinAndYangColor);
		}

		public void SetCounterSkill(Sprite icon, string text, Color yinAndYangColor)
		{
			btnCounterSkill.SetImage (icon, text);
			btnCounterSkill.SetYinAndYang(yinAndYangColor);
		}
	}
}
