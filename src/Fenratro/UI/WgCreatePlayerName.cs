/*
 * Collects a surname and a given name through two input fields, showing the defaults given to
 * SetDefaultName as placeholders. On confirm, an empty field falls back to its default. onConfirm
 * fires only when both resulting names are non-empty; otherwise a notice dialog appears.
 */
using DG.Tweening;
using Fenratro.Data;
using Fenratro.GameInput;
using UnityEngine.UI;
using UnityEngine;

namespace Fenratro.UI
{
	public class WgCreatePlayerName : UIBlock
	{
		[SerializeField] Text titleText;
		[SerializeField] Text surNameTitle;
		[SerializeField] Text nameTitle;
		[SerializeField] InputField surNameField;
		[SerializeField] InputField nameField;
		[SerializeField] WgButton btnConfirm;

		StringTableController StringTable;
		public InputNavigation CurrentNavigation => InputSelectable.Current;

		public System.Action<string, string> onConfirm;
		string defaulitSurname;
		string defaultLastName;

		#region Function

		protected override void Awake()
		{
			base.Awake();
			StringTable = new StringTableController();
		}

		protected override void Start()
		{
			base.Start();
			titleText.text = StringTable["UICreateRenameTitle"];
			string nameTag = StringTable["UICreateNameText"];
			// Splits the label by character: the first goes to the surname title and the second to
			// the name title. The string needs at least two characters, or Substring throws.
			surNameTitle.text = nameTag.Substring(0,1);
			nameTitle.text = nameTag.Substring(1, 1);
			btnConfirm.GetComponentInChildren<Text>().text = StringTable["OK"];
			btnConfirm.Confrim.DownEvent.AddListener(OnConfirmClick);
		}

		public override void Show()
		{
			base.Show();
			// Placeholders are read here, so SetDefaultName must run before Show for them to
			// appear.
			surNameField.placeholder.GetComponent<Text>().text = defaulitSurname;
			nameField.placeholder.GetComponent<Text>().text = defaultLastName;
			this.transform.localScale = Vector3.zero;
			this.transform.DOScale(1, 0.5f);
		}

		public void SetDefaultName(string surName, string lastName)
		{
			defaulitSurname = surName;
			defaultLastName = lastName;
		}

		void OnConfirmClick()
		{
			// If the field is empty and the default is also empty, CheckName rejects the result.
			string surName = surNameField.text == string.Empty ? defaulitSurname : surNameField.text;
			string lastName = nameField.text == string.Empty ? defaultLastName : nameField.text;
			if (CheckName(surName, lastName))
			{
				onConfirm?.Invoke(surName, lastName);
			}
		}

		/// <summary>
		/// 檢查姓氏與名字是否為空。
		/// </summary>
		/// <param name="surname"></param>
		/// <param name="name"></param>
		/// <returns> 皆有值回傳true，否則顯示提示並回傳false. </returns>
		bool CheckName(string surname, string name)
		{
			if (surname == string.Empty || name == string.Empty)
			{
				string message = "提示";
				string title = "姓名欄位不可以有空值";
				System.Action<bool> onClick = (bool confirm) => { };
				// The dialog is informational; its callback ignores the answer.
				Game.UI.ShowDialog(message, title, onClick, false);
				return false;
			}
			return true;
		}
		#endregion

		public void ClearData()
		{
			// After clearing, the next confirm uses the defaults unless the user types again.
			surNameField.text = string.Empty;
			nameField.text = string.Empty;		
		}
	}
}
