/*
 * Keeps editable copies of the keyboard and joystick bindings for a rebinding panel and drives the
 * view through the UpdateKeyGroup, UpdateKey and ShowHint callbacks. GetHotkeysData copies the
 * mappings out of the input manager, and the edits change only those copies. SaveHotkeysToData
 * pushes them back and writes them to disk. The steps must run in order: OnKeyClick stores the
 * selected binding, then ChangeKey applies a new code to it. On a keyboard conflict ChangeKey
 * checks the whole keyboard list, while a joystick conflict is checked only within the selected
 * key's group. A conflict with a group 10 binding is refused, and any other conflict is offered as
 * a swap through a dialog.
 */
using System;
using System.Collections.Generic;
using Fenratro;
using Fenratro.Controller;
using Fenratro.Utility;
using UnityEngine;

public class HotkeysController
{
	private InputManager inputController;
	private StringTableController StringTable;

	/// <summary>
	/// Working copies filled by GetHotkeysData. Edits overwrite KeyCode in place and reach the
	/// input manager only through SetHotkeysToData.
	/// </summary>
	public List<InputEventArgs> KeyboardArgs = new List<InputEventArgs>(); //鍵盤按鍵相關的
	public List<InputEventArgs> JoystickArgs = new List<InputEventArgs>();//手把按鍵相關的

	//for UI panel
	private string keyIdSelect;
	/// <summary>
	/// Together with keyIdSelect, this is the binding picked by OnKeyClick. ChangeKey and its
	/// conflict checks read these fields, so a key must be clicked before a new code is applied.
	/// </summary>
	private Key keySelect;
	private KeyCode keycodeSelect;

	/// <summary>
	/// Tab 0 selects the keyboard list, and any other value selects the joystick list.
	/// </summary>
	private List<InputEventArgs> KeyList { get { return (currentTab == 0) ? KeyboardArgs : JoystickArgs; } }//實際應用到的 key列表 : 鍵盤列表
	public bool waitForInputMode;
	/// <summary>
	/// 0 is keyboard and 1 is joystick. ChangeKey changes nothing for any other value.
	/// </summary>
	public int currentTab;

	/// <summary>
	/// These three hint texts are looked up once in the constructor.
	/// </summary>
	private string successText = string.Empty;
	private string failedText0 = string.Empty;
	private string failedText1 = string.Empty;

	// MVC-V
	public Action<string, List<InputEventArgs>> UpdateKeyGroup;
	public Action<string, InputEventArgs> UpdateKey;
	public Action ShowHint;

	/// <summary>
	/// Takes the shared input manager from Game.Input and resolves the success and failure hints
	/// from the string table.
	/// </summary>
	public HotkeysController(StringTableController stringTableController)
	{
		inputController = Game.Input;
		StringTable = stringTableController;

		successText = StringTable["UIHotkeyHintSuccess"];
		failedText0 = StringTable["UIHotkeyHintFailed0"];
		failedText1 = StringTable["UIHotkeyHintFailed1"];
	}

	/// <summary>
	/// Maps group numbers to binding IDs. Joystick conflicts are searched only inside the selected
	/// key's group, so rebinding Jump compares only against AddSpeed, Steal and the other group 1
	/// IDs. A conflicting binding in group 10 is never swapped.
	/// </summary>
	private Dictionary<int, List<string>> keygroupDic = new Dictionary<int, List<string>>
	{
		{0, new List<string>{ "Up", "Down", "Left", "Right",
			 "NumberUp", "NumberDown", "NumberLeft", "NumberRight",
			 "DpadUp", "DpadDown", "DpadLeft", "DpadRight",
			 "LB", "RB", "LT", "RT", "Confrim", "Cancel" }
		},
		{1, new List<string>{"Jump","AddSpeed", "Steal","ShowHerb","AutoRun","SaveGame","ScreenShot","Ambush" }},
		{2, new List<string>{"X","Y","System","Main","Team","System","Talent","Map","Alchemy","Achievement" }},
		{3, new List<string>{"SkillShortcut1","SkillShortcut2","SkillShortcut3","SkillShortcut4","SkillShortcut5","SkillShortcut6",
				"OpenLearnedSkill","OpenInventory","BattleWaiting","BattleRest","LeftAnalogPress","RightAnalogPress"}},
		{10,new List<string>{"Up2","Down2","Left2","Right2","Confrim2" }}
	};

	//tab食鍵盤或手柄; 對應更新按鍵UI
	public void TabClick(int idx)
	{
		// Any idx other than 0 or 1 still sets currentTab, but the view then gets an empty type
		// string and an empty list.
		currentTab = idx;
		List<InputEventArgs> tempKeyList = new List<InputEventArgs>();
		string tempKeyType = string.Empty;
		switch (idx)
		{
			case 0:
				tempKeyList = KeyboardArgs;
				tempKeyType = nameof(KeyboardControl);
				break;
			case 1:
				tempKeyList = JoystickArgs;
				tempKeyType = nameof(JoystickControl);
				break;
		}

		UpdateKeyGroup?.Invoke(tempKeyType, tempKeyList);
	}

	//點擊指定按鍵
	public void OnKeyClick(string id)
	{
		// Searches only the current tab's list. On a miss the error is logged and the previous
		// selection stays in effect.
		var target = KeyList.Find(k => k.ID == id);
		if (target == null)
		{
			Fenratro.Logger.LogError($"找不到ID = {id}的Key");
			return;
		}

		keyIdSelect = target.ID;
		keySelect = target.Key;
		keycodeSelect = target.KeyCode;
		ShowHint?.Invoke();
	}

	//read game data
	public void GetHotkeysData()
	{
		// Builds new InputEventArgs objects copying ID, Key and KeyCode, so later edits leave the
		// mapping entries as they were until SetHotkeysToData writes them back.
		KeyboardArgs.Clear();
		var keyboardMapping = inputController.GetMapping<KeyboardControl>();
		foreach (var key in keyboardMapping)
		{
			InputEventArgs tempArgs = new InputEventArgs
			{
				ID = key.ID,
				Key = key.Key,
				KeyCode = key.KeyCode,
			};
			KeyboardArgs.Add(tempArgs);
		}

		JoystickArgs.Clear();
		var joystickMapping = inputController.GetMapping<JoystickControl>();
		foreach (var key in joystickMapping)
		{
			InputEventArgs tempArgs = new InputEventArgs
			{
				ID = key.ID,
				Key = key.Key,
				KeyCode = key.KeyCode,
			};
			JoystickArgs.Add(tempArgs);
		}
	}

	// write temp data
	private void SetHotKeyTemp<T>(string id, Key key, KeyCode keycode) where T : Control
	{
		// JoystickControl selects the joystick list, and any other Control type selects the
		// keyboard list. An entry matches only when both ID and Key agree.
		if (typeof(T).Equals(typeof(JoystickControl)))
		{
			var target = JoystickArgs.Find(x => x.ID == id && x.Key == key);
			if (target == null)
			{
				Fenratro.Logger.LogError($"找不到對應的Key{key.ToString()}");
				return;
			}
			target.KeyCode = keycode;
		}
		else
		{
			var target = KeyboardArgs.Find(x => x.ID == id && x.Key == key);
			if (target == null)
			{
				Fenratro.Logger.LogError($"找不到對應的Key{key.ToString()}");
				return;
			}
			target.KeyCode = keycode;
		}
	}

	// hotkeysToSet
	public void SetHotkeysToData<T>() where T : Control
	{
		// Uses the same type dispatch as SetHotKeyTemp and pushes every entry of the chosen list
		// into the input manager.
		List<InputEventArgs> tempArgs = typeof(T).Equals(typeof(JoystickControl)) ? JoystickArgs : KeyboardArgs;

		foreach (var key in tempArgs)
		{
			inputController.SetKeyCode<T>(key.ID, key.Key, key.KeyCode);
		}
	}

	// save data
	public void SaveHotkeysToData()
	{
		// Each list is written into the input manager before that control type is saved, so each
		// file gets the edited codes.
		SetHotkeysToData<KeyboardControl>();
		inputController.SaveData<KeyboardControl>("hotkey.json");
		SetHotkeysToData<JoystickControl>();
		inputController.SaveData<JoystickControl>("hotkey_joystick.json");
	}

	// load default
	public void LoadDefaultSettings()
	{
		// Resets only the current tab. A default entry with no matching ID and Key in the working
		// list is logged and skipped. The result stays unsaved until SaveHotkeysToData.
		if (currentTab == 0)
		{
			var keyboardSetting = inputController.GetDefaultKeyboard();
			foreach (var key in keyboardSetting.Mapping)
			{
				SetHotKeyTemp<KeyboardControl>(key.ID, key.Key, key.KeyCode);
			}
			UpdateKeyGroup?.Invoke(nameof(KeyboardControl), KeyboardArgs);
		}
		else
		{
			var joystickSetting = inputController.GetDefaultJoystick();
			foreach (var key in joystickSetting.Mapping)
			{
				SetHotKeyTemp<JoystickControl>(key.ID, key.Key, key.KeyCode);
			}
			UpdateKeyGroup?.Invoke(nameof(JoystickControl), JoystickArgs);
		}
	}
	#region IfOverrideKey
	//輸入要set的按鍵，並判斷是否和原先存在的按鍵衝突
	public string ChangeKey(KeyCode inputKeyCode)
	{
		string tempHint = string.Empty;
		string hintKeyString = GetString(inputKeyCode);
		// The three mouse buttons are refused with failedText0 before any conflict check.
		if(inputKeyCode == KeyCode.Mouse0 || inputKeyCode == KeyCode.Mouse1 || inputKeyCode ==KeyCode.Mouse2)//指定保留鍵
		{
			tempHint = failedText0;
		}
		else
		{
			if (currentTab == 0)//for keyboard
			{
				string duplicatedKeyId;
				// On the keyboard tab the search covers every keyboard binding, not just one
				// group.
				if (IsKeySetInList(inputKeyCode, keycodeSelect, out duplicatedKeyId))
				{
					// A clash with a group 10 binding is refused with the key name plus
					// failedText1, and nothing changes.
					if (GetKeyGroup(duplicatedKeyId) == 10)
					{
						tempHint = hintKeyString + failedText1;
					}
					else
					{
						Key duplicatedKey = KeyboardArgs.Find(kb => kb.ID == duplicatedKeyId).Key;
						string duplicatedKeyString = GetString(duplicatedKey);
						
						// The format string receives the new key's name as {0} and the conflicting
						// action's description as {1}.
						string tempString = StringTable["UIHotkeyHintExchange"];
						tempString = string.Format(tempString, hintKeyString, duplicatedKeyString);
						Action<bool> dialogCB = confirm =>
						{
							if (confirm)
							{
								ExchangeKey<KeyboardControl>(keyIdSelect, duplicatedKeyId);
							}
						};
						// The swap happens only in the callback when the player confirms, so this
						// branch returns an empty hint.
						Game.UI.ShowDialog(string.Empty, tempString, dialogCB, false);
					}
				}
				else
				{
					// With no conflict, the code is written, the view gets the updated entry, and
					// the hint is the key name plus successText.
					SetHotKeyTemp<KeyboardControl>(keyIdSelect, keySelect, inputKeyCode);
					InputEventArgs setEvent = KeyboardArgs.Find(k => k.ID == keyIdSelect);
					UpdateKey?.Invoke(nameof(KeyboardControl), setEvent);
					tempHint = hintKeyString + successText;
				}
			}
			else if (currentTab == 1)//for joystick
			{
				// On the joystick tab the search is limited to the selected key's group by
				// IsKeyDuplicated.
				if (IsKeyDuplicated(inputKeyCode, keycodeSelect, out string duplicatedKeyId))
				{
					if (GetKeyGroup(duplicatedKeyId) == 10)
					{
						tempHint = hintKeyString + failedText1;
					}
					else
					{
						Key duplicatedKey = JoystickArgs.Find(js => js.ID == duplicatedKeyId).Key;
						string duplicatedKeyString = GetString(duplicatedKey);

						string tempString = StringTable["UIHotkeyHintExchange"];
						tempString = string.Format(tempString, hintKeyString, duplicatedKeyString);
						Action<bool> dialogCB = confirm =>
						{
							if (confirm)
							{
								ExchangeKey<JoystickControl>(keyIdSelect, duplicatedKeyId);
							}
						};
						Game.UI.ShowDialog(string.Empty, tempString, dialogCB, false);
					}
				}
				else
				{
					SetHotKeyTemp<JoystickControl>(keyIdSelect, keySelect, inputKeyCode);
					InputEventArgs setEvent = JoystickArgs.Find(k => k.ID == keyIdSelect);
					UpdateKey?.Invoke(nameof(JoystickControl), setEvent);
					tempHint = hintKeyString + successText;
				}
			}
		}

		// Returns empty when a swap dialog was shown or when currentTab is neither 0 nor 1.
		return tempHint;
	}

	//交換sethotkeys 兩按鍵的Keycode
	private void ExchangeKey<T>(string thisKeyId, string targetKeyId) where T : Control
	{
		// Both codes are read before either write, so the second write still uses the original
		// value. For example, A=Space and B=J become A=J and B=Space. Lookups use the current
		// tab's list, while T picks the list that SetHotKeyTemp writes to.
		InputEventArgs tempArgs = KeyList.Find(k => k.ID == thisKeyId);
		KeyCode tempKeyCode = tempArgs.KeyCode;
		InputEventArgs targetArgs = KeyList.Find(k => k.ID == targetKeyId);
		KeyCode targetKeyCode = targetArgs.KeyCode;
		SetHotKeyTemp<T>(thisKeyId, tempArgs.Key, targetKeyCode);
		SetHotKeyTemp<T>(targetKeyId, targetArgs.Key, tempKeyCode);

		UpdateKey?.Invoke(typeof(T).Name, tempArgs);
		UpdateKey?.Invoke(typeof(T).Name, targetArgs);
	}

	//在已經相同組別內（join:1st keyword）裡面確認輸入key是否和原先存在事件的相衝突
	private bool IsKeySetInList(KeyCode inputKeycode, KeyCode originKeycode, out string duplicateKeyId)
	{
		// Re-entering the selected key's own code is not a conflict. Otherwise the method returns
		// the first entry in the tab's list with the same code. The selected entry holds
		// originKeycode, so it cannot match itself.
		duplicateKeyId = string.Empty;
		bool isDuplicate = false;
		List<InputEventArgs> tempInputEventList = currentTab == 0 ? KeyboardArgs : JoystickArgs;
		if (inputKeycode == originKeycode)
		{
			isDuplicate = false;
		}
		else
		{
			foreach (var KB in tempInputEventList)
			{
				if (KB.KeyCode == inputKeycode)
				{
					duplicateKeyId = KB.ID;
					isDuplicate = true;
					break;
				}
			}
		}
		return isDuplicate;
	}

	//for手柄，在相同組別內確認當下輸入搖桿按鍵是否有衝突
	private bool IsKeyDuplicated(KeyCode inputKeycode, KeyCode originKeycode, out string duplicateKeyId)
	{
		duplicateKeyId = string.Empty;
		if (inputKeycode == originKeycode)
		{
			return false;
		}

		// A selected ID found in no group (-1, already logged by GetKeyGroup) is treated as having
		// no conflict.
		int group = GetKeyGroup(keyIdSelect);
		if (group == -1)
		{
			return false;
		}

		// IDs in the group that have no joystick entry are skipped.
		foreach (var key in keygroupDic[group])
		{
			var keyJoystick = JoystickArgs.Find(js => js.ID == key);
			if (keyJoystick != null)
			{
				if (keyJoystick.KeyCode == inputKeycode)
				{
					duplicateKeyId = keyJoystick.ID;
					return true;
				}
			}
		}

		return false;
	}
	#endregion

	#region GetString
	private string GetString(Key key)
	{
		// Looks up "KeyDesc_" plus the enum name and falls back to the bare enum name when the
		// entry is null or empty.
		string actionString = StringTable[$"KeyDesc_{key.ToString()}"];
		if (actionString.IsNullOrEmpty())
		{
			actionString = key.ToString();
		}
		return actionString;
	}

	private string GetString(KeyCode keycode)
	{
		// For example, KeyCode.Space looks up "KeyName_Space" and shows "Space" if that entry is
		// null or empty.
		string str = StringTable[$"KeyName_{keycode.ToString()}"];
		if (str.IsNullOrEmpty())
		{
			str = keycode.ToString();
		}
		return str;
	}

	#endregion
	/// <summary>
	/// Returns the first group, in dictionary enumeration order, whose list contains the ID. It
	/// returns -1, with an error logged, when no group contains it.
	/// </summary>
	private int GetKeyGroup(string currentKeyId)
	{
		int group = -1;
		foreach (KeyValuePair<int, List<string>> dic in keygroupDic)
		{
			if (dic.Value.Exists(key => key == currentKeyId))
			{
				group = dic.Key;
				break;
			}
		}

		if (group == -1)
		{
			Fenratro.Logger.LogError($"沒找到KeyGroup分類");
		}

		return group;
	}
}
