/*
 * Character detail panel showing name, nickname, description, HP/MP/exp bars, AP, physique, level,
 * carried weight, personality axes, condition buffers, the normal buffer, equipment slots and an
 * optional rotatable 3D model. Awake maps every EquipType to its slot widget and wires the slot
 * events. SetData then binds a character, subscribing to its property, equipment and data change
 * events, and redraws everything. Later changes arrive through OnPropertyChanged, SetEquipment and
 * SetProperty, which update only the affected parts. Slot selection and unequip requests are not
 * acted on here but raised as events for whoever subscribes.
 */
using Fenratro.Data;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Fenratro.Utility;
using System.ComponentModel;

namespace Fenratro.UI
{
	class WgCharacterOverview : UIBlock, IDragHandler
	{
		[SerializeField] private Text NameText;
		[SerializeField] private WgButton NicknameButton;
		[SerializeField] private Text NicknameText;
		[SerializeField] private Text DescriptionText;
		[SerializeField] private WgFilled HpFilled;
		[SerializeField] private WgFilled MpFilled;
		[SerializeField] private Text MaxApText;
		[SerializeField] private Text ApText;
		[SerializeField] private Text PhysiqueText;
		[SerializeField] private Text ExpFilledLabel;
		[SerializeField] private WgFilled ExpFilled;
		[SerializeField] private Text WeightLabel;
		[SerializeField] private Text WeightText;

		[SerializeField] private Text LevelLabel;
		[SerializeField] private Text LevelText;

		[SerializeField] private WgCharacterPersonality Personality;
		[SerializeField] private WgTalentRadar TalnetRadar;
		[SerializeField] private WgCharacterBuffer buffer;
		[SerializeField] private WgCharacterNormal normalBuff;

		[DisplayName("目前裝備欄位名稱")]
		[SerializeField] private List<Text> equipTexts;


		/// <summary>目前角色Index裝備</summary>
		[DisplayName("目前裝備")]
		[SerializeField] private List<WgEquip> wgEquips = new List<WgEquip>();

		/// <summary>
		/// After Awake this holds one key per EquipType value; types without a slot widget map to
		/// null, which is why lookups use ?. or null checks.
		/// </summary>
		private Dictionary<EquipType, WgEquip> wgEquipDict = new Dictionary<EquipType, WgEquip>();


		/// <summary>裝備點擊時彈出視窗，顯示裝備細節。</summary>
		public event Action<RectTransform, InventoryEx> OnEquipmentSelect;

		public event Action OnEquipmentDeselect;

		/// <summary>
		/// Raised only from OnCancelDown and only for a slot that holds an item; this class does
		/// not change the equipment itself.
		/// </summary>
		public event Func<EquipType, bool> OnEquipmentCancel;

		/// <summary>是否要顯示模型</summary>
		[SerializeField] private bool isShow3DModel = true;
		[SerializeField] private GameObject show3DModelPrefab;
		//目前顯示的模型
		private Show3DModel show3DModel;

		/// <summary>
		/// Assigning goes through CheckCharacter, which moves the event subscriptions; the getter
		/// returns the last bound character.
		/// </summary>
		ICharacter characterData { get => _characterData; set => CheckCharacter(value); }
		/// <summary>
		/// Hash code of the bound character, compared on each assignment so that rebinding the same
		/// object does not subscribe twice.
		/// </summary>
		int _lastHash = int.MinValue;

		private StringTableController stringTable;
		private InventoryEx inventoryEx;
		private ICharacter _characterData;

		string _majorWeaponID = "";
		string _minorWeaponID = "";

		protected override void Awake() {
            base.Awake();

			stringTable = new StringTableController();

			//將Equip : "key"+EquipType,"value"+WgEquip 裝入dictionary內
			foreach (EquipType itemEquip in (EquipType[])Enum.GetValues(typeof(EquipType))) {
				//裝備欄
				foreach (WgEquip itemWgEquip in wgEquips) {
					// Only the first widget found for a type is wired and stored; later widgets
					// with the same type are skipped.
					if (itemWgEquip.equipType == itemEquip) {
						if (!wgEquipDict.ContainsKey(itemEquip)) {
							itemWgEquip.Confrim.DownEvent.AddListener(() => OnCancelDown(itemWgEquip.equipType));
							itemWgEquip.SelectEvent.AddListener(() => OnSelect(itemWgEquip.equipType));
							itemWgEquip.DeselectEvent.AddListener(() => OnEquipmentDeselect?.Invoke());
							wgEquipDict.Add(itemEquip, itemWgEquip);
						}
					}
				}
				if (!wgEquipDict.ContainsKey(itemEquip)) {
					wgEquipDict.Add(itemEquip, null);
				}
			}

			// The model is a separate instance created from the prefab, owned by this panel and
			// destroyed in OnDestroy.
			if (isShow3DModel) {
				GameObject go3DModel = Instantiate(show3DModelPrefab);
				show3DModel = go3DModel.GetComponent<Show3DModel>();
			}
		}

		WgEquip currentDragCell;
		[SerializeField] Image dragImage;
		/// <summary>
		/// A drag starts only from a slot that holds an item: its icon moves to dragImage and the
		/// slot shows its empty background.
		/// </summary>
		private void OnBeginDrag(WgEquip cell) {
			if (_characterData.Equip[cell.equipType] == null) {
				return;
			}

			currentDragCell = cell;
			dragImage.sprite = currentDragCell.GetIconImage();
			currentDragCell.ShowItemImage(false);
			currentDragCell.ShowBGImage(true);
		}

		private void DragEvent() {
			if (currentDragCell == null) {
				return;
			}
			dragImage.transform.position = Input.mousePosition;
		}

		private void OnEndDrag(WgEquip cell) {
			if (currentDragCell == null) {
				return;
			}
			Vector3 mousePosition = dragImage.transform.position;
			float d = cell.GetComponent<RectTransform>().sizeDelta.magnitude;

			// Dropping farther from the slot than the length of its size vector counts as pulling
			// the item off; for a 100 by 100 slot that is about 141. Otherwise the slot shows its
			// item again.
			if (Mathf.Abs(Vector2.Distance(mousePosition, cell.transform.position)) > d) {
				OnCancelDown(cell.equipType);
			} else {
				cell.ShowBGImage(false);
				cell.ShowItemImage(true);
			}
			dragImage.transform.position = new Vector3(3000, 3000);
			dragImage.sprite = null;
			// Clearing the cell ends the drag, so DragEvent stops moving the image.
			currentDragCell = null;
		}

		protected override void Start() {
			base.Start();
			NicknameButton.Confrim.DownEvent.AddListener(OnNicknameButtonClick);

			LevelLabel.text = stringTable["UITeamLevelLabel"];
			ExpFilledLabel.text = stringTable["UITeamExpLabel"];
			WeightLabel.text = stringTable["UITeamWeightLabel"];
			Personality.SetText(stringTable["UITeamPersonality1"], stringTable["UITeamPersonality2"],
				stringTable["UITeamPersonality3"], stringTable["UITeamPersonality4"], stringTable["UITeamPersonality5"],
				stringTable["UITeamPersonality6"], stringTable["UITeamPersonality7"]);

			//設定裝備欄位名稱
			for (int i = 0; i < equipTexts.Count; i++) {
				// Column names come from the keys UITeamEquipColumn0, UITeamEquipColumn1 and so
				// on, by list index; a null lookup leaves the label empty.
				equipTexts[i].text = stringTable[$"UITeamEquipColumn{i}"] ?? string.Empty;
			}
		}

		protected override void OnDestroy() {
			// Unsubscribes from the bound character before the panel goes away, then destroys the
			// model instance it created.
			RemoveListener();
			if (isShow3DModel)
				if (show3DModel != null)
					Destroy(show3DModel.gameObject);
			base.OnDestroy();
		}

		void CheckCharacter(ICharacter data) {
			// Rebinds only when the hash differs: the old handlers come off first, then the new
			// character's property, equipment and data events are subscribed.
			if (data.GetHashCode() != _lastHash) {
				RemoveListener();
				if (data == null) {
					_lastHash = int.MinValue;
				} else {
					_lastHash = data.GetHashCode();
					_characterData = data;
					_characterData.PropertyChanged += OnPropertyChanged;
					_characterData.Equip.ValueChanged += SetEquipment;
					_characterData.Data.ValueChanged += SetProperty;
				}
			}
		}

		private void RemoveListener() {
			if (_characterData != null) {
				_characterData.PropertyChanged -= OnPropertyChanged;
				_characterData.Equip.ValueChanged -= SetEquipment;
				_characterData.Data.ValueChanged -= SetProperty;
			}
		}

		void OnPropertyChanged(object obj, PropertyChangedEventArgs arg) {
			switch (arg.PropertyName) {
				// Name and SurName both redraw the full name, since the label shows their
				// concatenation; other property names are ignored.
				case "Name":
				case "SurName":
					SetName();
					break;
				case "Level":
					SetLevel();
					break;
				case "Exp":
					SetExp();
					break;
			}
		}

		void SetProperty(CharacterProperty type, Property property = null) {
			switch (type) {
				case CharacterProperty.HP:
				case CharacterProperty.MaxHP:
					// Either half of the pair redraws the bar from both current values, so the
					// passed property is not needed here.
					if (HpFilled != null) {
						HpFilled.SetValue(
							characterData.Data[CharacterProperty.HP].Value,
							characterData.Data[CharacterProperty.MaxHP].Value);
					}
					break;
				case CharacterProperty.MP:
				case CharacterProperty.MaxMP:
					if (MpFilled != null) {
						MpFilled.SetValue(
							characterData.Data[CharacterProperty.MP].Value,
							characterData.Data[CharacterProperty.MaxMP].Value);
					}
					// An MP change also schedules a weight refresh.
					SetWeight();
					break;
				case CharacterProperty.AP:
					// These three cases read the passed property, which defaults to null, so
					// SetData writes AP, MaxAP and Physique itself.
					if (ApText != null)
						ApText.text = property?.Value.ToString();
					break;
				case CharacterProperty.MaxAP:
					if (MaxApText != null)
						MaxApText.text = property?.Value.ToString();
					break;
				case CharacterProperty.Physique:
					if (PhysiqueText != null)
						PhysiqueText.text = property?.Value.ToString();
					break;
				case CharacterProperty.Moral:
					Personality.SetMoral(characterData.Data[CharacterProperty.Moral].Value);
					break;
				case CharacterProperty.Madness:
					Personality.SetMadness(characterData.Data[CharacterProperty.Madness].Value);
					break;
				case CharacterProperty.YinAndYang:
					Personality.SetYinAndYang(characterData.Data[CharacterProperty.YinAndYang].Value);
					break;
				case CharacterProperty.Wounded:
				case CharacterProperty.Injured:
				case CharacterProperty.Poisoned:
					SetBuffers();
					break;
			}
		}

		private void SetWeight() {
			// Sums Weight over slots whose item is an EquipInventoryItem and colours the total red
			// when it exceeds MaxWeight; a weight of 12 with a maximum of 10 gives a red 12
			// followed by / 10.
			Action setWeight = () => {
				if (WeightText != null) {
					int weight = 0;
					foreach (var item in characterData.Equip) {
						if (item.Value != null && item.Value.Item != null &&
							item.Value.Item is EquipInventoryItem) {
							weight += item.Value.Weight;
						}
					}
					int maxWeight = characterData.MaxWeight;

					string startColor = "<color=#FFFFFF>";
					if (weight > maxWeight) startColor = "<color=#FF0000>";
					WeightText.text = startColor + weight + "</color> / " + maxWeight;
				}
			};
			// The sum runs from a timer after 0.01 seconds rather than at once, and each call
			// starts its own timer.
			Timer timer = new Timer(0.01f, () => {
				setWeight();
			});
			timer.Start();


		}

		private void RemoveEquipment(EquipType type) {
			wgEquipDict[type]?.RemoveEquip();
			SetWeight();
		}

		private void SetEquipment(EquipType type, InventoryEx lastEquip, InventoryEx equip) {
			SetEquipment(type, equip);
}

		private void SetEquipment(EquipType type, InventoryEx equip) {
			// A null equip clears the slot. An equip with no Item also clears the character's slot
			// in the data before clearing the widget.
			if (equip == null) { RemoveEquipment(type); return; }

			if (equip.Item == null) {
				_characterData.Equip[type] = null;
				RemoveEquipment(type);
				return;
			}

			//設定書的解鎖欄

			if (type == EquipType.Book) {
				var lsNode = characterData.LearningSkillNode;
				wgEquipDict[type]?.SetEquip(equip, lsNode);
			}  else {
				wgEquipDict[type]?.SetEquip(equip);
				SetWeight();
			}
		}

		void SetExp() {
			if (ExpFilled != null) {
				ExpFilled.SetValue(characterData.Exp, characterData.MaxExp);
			}

			// Exp changes also refresh the book slot's learning skill node from the character.
			if (wgEquipDict[EquipType.Book] != null) {
				wgEquipDict[EquipType.Book].SetBookLearningSkillNode(characterData.LearningSkillNode);
			}
		}

		void SetName() {
			if (NameText != null) {
				NameText.text = characterData.SurName + characterData.Name;
			}
		}

		void SetLevel() {
			if (LevelText != null) {
				LevelText.text = characterData.Level.ToString();
			}
		}

		void SetBuffers() {
			if (characterData == null) {
				return;
			}

			int wounded = characterData.Data[CharacterProperty.Wounded].Value;
			int injured = characterData.Data[CharacterProperty.Injured].Value;
			int poisoned = characterData.Data[CharacterProperty.Poisoned].Value;
			// Passes the three condition values together, so the buffer widget redraws them as one
			// set.
			buffer.UpdtaeView(new Dictionary<CharacterProperty, int> {
				{CharacterProperty.Wounded, wounded },
				{CharacterProperty.Injured, injured },
				{CharacterProperty.Poisoned, poisoned }
				});
		}

		/// <summary>
		/// A horizontal drag turns the avatar around its up axis by one degree per pixel, with the
		/// sign opposite to the drag delta.
		/// </summary>
		public void OnDrag(PointerEventData eventData) {
			if (isShow3DModel)
				if (show3DModel.avatarObject != null)
					show3DModel.avatarObject.transform.Rotate(Vector3.up, -eventData.delta.x);
		}

		/// <summary>
		/// Binds a character and redraws every part. A character without a nickname gets the
		/// defaultNickname item, marked available and not new. Model errors are logged rather than
		/// thrown, so the rest of the panel still fills.
		/// </summary>
		public void SetData(ICharacter data) {
            InputSelectable.SetCurrent(null);
			characterData = data;
            SetName();
            if (NicknameText != null) {
				if (characterData.Nickname == null) {
					NicknameItem defalut = Game.Data.Get<NicknameItem>("defaultNickname");
					if (defalut != null) {
						defalut.isAvailable = true;
						defalut.isNew = false;
						data.Nickname = defalut;
					}
				}
				// A nickname without a Name shows the UITeamNoNickname string.
				NicknameText.text = characterData.Nickname.Name ?? stringTable.GetValue("UITeamNoNickname");
			}

			if (DescriptionText != null) {
				DescriptionText.text = characterData.Description;
			}


			SetProperty(CharacterProperty.HP);
			SetProperty(CharacterProperty.MP);
			SetProperty(CharacterProperty.Moral);
			SetProperty(CharacterProperty.Madness);
			SetProperty(CharacterProperty.YinAndYang);
			SetExp();
			SetLevel();
			SetBuffers();

			if (normalBuff) {
				normalBuff.SetCharacterId(characterData.Id);
			}

			if (ApText != null) {
				ApText.text = data.Data[CharacterProperty.AP].Value.ToString();
			}
			if (MaxApText != null) {
				MaxApText.text = data.Data[CharacterProperty.MaxAP].Value.ToString();
			}
			if (PhysiqueText != null) {
				PhysiqueText.text = data.Data[CharacterProperty.Physique].Value.ToString();
			}

			if (TalnetRadar != null) {
			}

			if (isShow3DModel) {
				try {
					show3DModel.SetAvatar(characterData);
				} catch (Exception ex) {
					Logger.LogError("在顯示人物3D模型時出了問題 : " + ex);
				}
			}

			if (characterData.Equip != null) {
				foreach (var item in characterData.Equip) {
					// The fashion slot is visible only for the character whose Id is Player.
					if (item.Key == EquipType.Fashion) {
						bool i = characterData.Id == "Player" ? true : false;
						wgEquipDict[item.Key].gameObject.SetActive(i);
					}
					// Every slot is cleared first and refilled only if it holds an item, so
					// equipment from a previously shown character does not linger.
					RemoveEquipment(item.Key);
					if (item.Value != null && item.Value.Item != null) {
						SetEquipment(item.Key, item.Value);
					}

				}
			}


		}

		/// <summary>
		/// Opens an overlay and then the nickname dialog; the dialog's callbacks write the chosen
		/// name to NicknameText and close the overlay.
		/// </summary>
		private void OnNicknameButtonClick() {
			UIOverlay overlay = Game.UI.Open<UIOverlay>();
			UINickname nickname = Game.UI.Open<UINickname>();
			nickname.Character = _characterData as Character;
			nickname.UpdateNickName = name => {
				NicknameText.text = name;
			};
			nickname.CloseOverlay = () => overlay.Close();
		}

		/// <summary>裝備己裝備的位置</summary>
		private void OnSelect(EquipType type) {
			//顯示
			var rectTransform = wgEquipDict[type].transform as RectTransform;
			// The inventory is null for an empty slot and is passed on unchanged.
			InventoryEx inventory = characterData.Equip[type];
			OnEquipmentSelect?.Invoke(rectTransform, inventory);
		}

		/// <summary>脫下裝備</summary>
		private void OnCancelDown(EquipType type) {
			if (_characterData.Equip[type] == null) {
				return;
			}
			OnEquipmentCancel?.Invoke(type);
		}
	}
}
