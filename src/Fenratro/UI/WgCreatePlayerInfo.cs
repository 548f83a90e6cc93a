/*
 * Shows a created character's summary and a 3D model. The summary covers name, HP/MP, recover AP,
 * money, personality values, first talent and skill properties. The model is rendered through a
 * separately instantiated Show3DModel object. SetData fills the panels and keeps the data as
 * currentData, which the random-property and start callbacks pass back; the rename and
 * reinvestigate callbacks carry no data. Button listeners are added in Start and removed in
 * OnDestroy, and the model object exists from Awake until Destroy3DModel is called.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
	public class WgCreatePlayerInfo : UIBlock
	{
		[SerializeField] Text playerNickname;
		[SerializeField] Text playerName;
		[SerializeField] List<Sprite> baseIcons;
		[SerializeField] List<WgTipCell> baseInfo;
		[SerializeField] WgCharacterPersonality wgPersonality;
		[SerializeField] Text defTalentTitle;
		[SerializeField] Text defTalent;
		[SerializeField] WgCreatePlayerProperty wgProperty;
		[SerializeField] WgButton btnRename;
		[SerializeField] WgButton btnReinvestigate;
		[SerializeField] WgButton btnRandomProperty;
		[SerializeField] WgButton btnStart;
		[SerializeField] RawImage modelImage;
		[SerializeField] Button btnHelp;

		[SerializeField] GameObject show3DModelPrefab;
		Show3DModel show3DModel;

		StringTableController StringTable;
		CharacterData currentData;

		public Action renameClick;
		public Action reinvestigateClick;
		public Action<CharacterData> randomPropertyClick;
		public Action<Transform,CharacterData> startClick;

		protected override void Awake()
		{
			base.Awake();
			StringTable = new StringTableController();

			// Created as its own root object, not under this widget, so it is only removed through
			// Destroy3DModel.
			GameObject aniObj = Instantiate(show3DModelPrefab);
			show3DModel = aniObj.GetComponent<Show3DModel>();

			// The help button is optional; when it is unassigned no listener is added.
			btnHelp?.onClick.AddListener(() => Game.UI.ShowHelp(HelpCatalogType.Character_SkillProperty));
		}

		protected override void Start()
		{
			base.Start();
			SetButtonText();
			RegisterButtonEvents();
		}
		/// <summary>
		/// 只有顯示方式做動畫
		/// </summary>
		public override void Show()
		{
			base.Show();
			modelImage.color = new Color(1, 1, 1, 0);
			transform.localScale = Vector3.zero;
			transform.DOScale(1, 0.5f).OnComplete(() => {
				// The model image stays transparent until the scale-in completes, then fades in
				// over one second.
				modelImage.DOColor(new Color(1, 1, 1, 1), 1f);
			});
		}

		public void ShowWarning()
		{
			var warningUI = Game.UI.Open<UICreatePlayerWarning>();
			// Stops when Open returns no window.
			if (!warningUI) return;
			string warningTag = "DifficultyWarning";
			// Gathers every string table value whose key contains the tag, in the order the data
			// store yields them.
			string[] texts = Game.Data.Get<StringTableItem>().Where(s=>s.Key.Contains(warningTag)).Select(v=>v.Value.StringValue).ToArray();
			warningUI.SetText(texts);
		}
		public override void Hide()
		{
			base.Hide();
			modelImage.DOColor(new Color(1, 1, 1, 0), 1f);
		}

		protected override void OnDestroy()
		{
			UnregisterButtonEvents();
			btnHelp?.onClick.RemoveListener(() => Game.UI.ShowHelp(HelpCatalogType.Character_SkillProperty));
			base.OnDestroy();
		}

		#region Function

		void SetButtonText()
		{
			btnRename.GetComponentInChildren<Text>().text = StringTable["UICreateRename"];
			btnReinvestigate.GetComponentInChildren<Text>().text = StringTable["UICreateReinvestigate"];
			btnRandomProperty.GetComponentInChildren<Text>().text = StringTable["UICreateRandomProperty"];
			btnStart.GetComponentInChildren<Text>().text = StringTable["UICreateStartGame"];
		}

		void RegisterButtonEvents()
		{
			btnRename.Confrim.DownEvent.AddListener(OnRenameClick);
			btnReinvestigate.Confrim.DownEvent.AddListener(OnReinvestigateClick);
			btnRandomProperty.Confrim.DownEvent.AddListener(OnRandomPropertyClick);
			btnStart.Confrim.DownEvent.AddListener(OnStartClick);
		}

		void UnregisterButtonEvents()
		{
			btnRename.Confrim.DownEvent.RemoveListener(OnRenameClick);
			btnReinvestigate.Confrim.DownEvent.RemoveListener(OnReinvestigateClick);
			btnRandomProperty.Confrim.DownEvent.RemoveListener(OnRandomPropertyClick);
			btnStart.Confrim.DownEvent.RemoveListener(OnStartClick);
		}

		public void SetData(CharacterData data)
		{
			// A null argument is ignored, leaving the previous display and currentData in place.
			if (data != null)
			{
				currentData = data;
				// Surname and name are joined with no separator. A missing nickname becomes null,
				// which SetPlayerName shows as empty text.
				SetPlayerName(data.SurName + data.Name, data.Nickname?.Name);
				SetPropertyData(data);
				SetDefaultTalent(data);
				SetSkillProperty(data);
			}
		}

		//設定和調整玩家的3D模型
		public void SetPlayerModel(CharacterData data)
		{
			// Failures while building the avatar are logged instead of propagated, so the rest of
			// the screen still fills in.
			try
			{
				show3DModel.SetAvatar(data.Character);
			}
			catch (Exception ex)
			{
				Logger.LogError("在顯示人物3D模型時出了問題 : " + ex);
			}
		}

		public void SetPlayerName(string name, string nicknmae)
		{
			playerName.text = name;
			playerNickname.text = nicknmae == null ? string.Empty : nicknmae;
		}

		public void SetPropertyData(CharacterData character)
		{
			// Label keys are the enum type name followed by the property's numeric value.
			string HP = StringTable[nameof(CharacterProperty) + (int)CharacterProperty.HP];
			int hpValue = character.Data[CharacterProperty.HP].Value;
			int maxHPValue = character.Data[CharacterProperty.MaxHP].Value;
			// Base cells use fixed slots 0 to 3 for HP, MP, recover AP and money, each taking the
			// icon at the same index.
			SetBaseCell(0, HP, hpValue + " / " + maxHPValue);

			string MP = StringTable[nameof(CharacterProperty) + (int)CharacterProperty.MP];
			int mpValue = character.Data[CharacterProperty.MP].Value;
			int maxMPValue = character.Data[CharacterProperty.MaxMP].Value;
			SetBaseCell(1, MP, mpValue + " / " + maxMPValue);

			string recoverAP = StringTable[nameof(CharacterProperty) + (int)CharacterProperty.RecoverAP];
			int recoverAPValue = character.Data[CharacterProperty.RecoverAP].Value;
			SetBaseCell(2, recoverAP, recoverAPValue.ToString());

			string money = StringTable[nameof(CharacterProperty) + (int)CharacterProperty.Money];
			int moneyValue = character.Data[CharacterProperty.Money].Value;
			SetBaseCell(3, money, moneyValue.ToString());

			int moralValue = character.Data[CharacterProperty.Moral].Value;
			wgPersonality.SetMoral(moralValue);
			int madnessValue = character.Data[CharacterProperty.Madness].Value;
			wgPersonality.SetMadness(madnessValue);
			int yinAndYangValue = character.Data[CharacterProperty.YinAndYang].Value;
			wgPersonality.SetYinAndYang(yinAndYangValue);
			wgPersonality.SetText(StringTable["UITeamPersonality1"], StringTable["UITeamPersonality2"], 
				StringTable["UITeamPersonality3"], StringTable["UITeamPersonality4"], StringTable["UITeamPersonality5"], 
				StringTable["UITeamPersonality6"], StringTable["UITeamPersonality7"]);
		}

		public void SetDefaultTalent(CharacterData character)
		{
			defTalentTitle.text = StringTable["UITeamTalentName"];
			// Only the first clicked talent node is shown. None is shown when there is no node or
			// the talent lookup finds nothing.
			string talentID = character.TalentData.ClickedNodes.FirstOrDefault();
			if (talentID.IsNullOrEmpty()) { defTalent.text = StringTable["None"];return; }
			TalentItem item = Game.Data.Get<TalentItem>(talentID);
			defTalent.text = item == null ? StringTable["None"] : item.Name;

		}

		public void SetSkillProperty(CharacterData character)
		{
			Dictionary<CharacterProperty, int> skillProperty = new Dictionary<CharacterProperty, int>();
			foreach (var item in character.Data)
			{
				// Selects skills by numeric enum range, Fight through Qinggong inclusive, so this
				// depends on the enum's declaration order.
				if ((int)item.Key >= (int)CharacterProperty.Fight && (int)item.Key <= (int)CharacterProperty.Qinggong)
				{
					int value = item.Value.Value;
					skillProperty.Add(item.Key, value);
				}
			}
			wgProperty.SetTitle(StringTable["UITeamSkillProperty"]);
			wgProperty.UpdtaeView(skillProperty);
		}
		#endregion

		#region Button Function
		void OnRenameClick()
		{
			renameClick?.Invoke();
		}

		void OnReinvestigateClick()
		{
			reinvestigateClick?.Invoke();
		}

		void OnRandomPropertyClick()
		{
			randomPropertyClick?.Invoke(currentData);
		}

		void OnStartClick()
		{
			// Hands over the model's avatar transform together with the character being created.
			startClick?.Invoke(show3DModel.AvatarTarget, currentData);
		}
		#endregion
		void SetBaseCell(int idx, string t1, string t2)
		{
			// Slots beyond the list or left unassigned are skipped. baseIcons needs an entry at
			// every index that reaches here.
			if (baseInfo.Count <= idx)
			{
				return;
			}
			if (baseInfo[idx] == null)
			{
				return;
			}
			baseInfo[idx].Image = baseIcons[idx];
			baseInfo[idx].Text_1 = t1;
			baseInfo[idx].Text_2 = t2;
		}		
		
		public void Destroy3DModel()
		{
			Destroy(show3DModel.gameObject);
		}

		/// <summary>
		/// Shows or hides the random-property button.
		/// </summary>
		public void SetRandomButtonActice(bool active) { btnRandomProperty.gameObject.SetActive(active); }
	}
}
