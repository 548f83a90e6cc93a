/*
 * Holds one WgKeyCell per bindable action and fills them from a list of InputEventArgs. SetKeys
 * creates the string table and runs SetKey for each entry. SetKey turns the key and key code into
 * display text, finds the entry's cell through GetCell and initialises it. Entries whose ID has no
 * case in GetCell are passed over. The string table is only created in SetKeys, so a lone SetKey
 * call relies on an earlier SetKeys.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgKeySettings : UIWidget
    {
        /// <summary>
        /// Each cell is assigned in the Inspector and found by GetCell. A field left null just
        /// receives no binding for its ID.
        /// </summary>
        [SerializeField]
        [Header("一般操作鍵")]
        private WgKeyCell Up = null;
        [SerializeField]
        private WgKeyCell Down = null;
        [SerializeField]
        private WgKeyCell Left = null;
        [SerializeField]
        private WgKeyCell Right = null;
        [SerializeField]
        private WgKeyCell NumberUp = null;
        [SerializeField]
        private WgKeyCell NumberDown = null;
        [SerializeField]
        private WgKeyCell NumberLeft = null;
        [SerializeField]
        private WgKeyCell NumberRight = null;
        /// <summary>
        /// The shoulder and trigger cells are found by the IDs LB, RB, LT and RT.
        /// </summary>
        [SerializeField]
        private WgKeyCell LB = null;
        [SerializeField]
        private WgKeyCell RB = null;
        [SerializeField]
        private WgKeyCell LT = null;
        [SerializeField]
        private WgKeyCell RT = null;
        /// <summary>
        /// This cell is found by the ID string Confrim.
        /// </summary>
        [SerializeField]
        [Header("功能鍵")]
        private WgKeyCell Confirm = null;
        [SerializeField]
        private WgKeyCell Cancel = null;
        [SerializeField]
        private WgKeyCell X = null;
        [SerializeField]
        private WgKeyCell Y = null;
        [SerializeField]
        private WgKeyCell AddSpeed = null;
        [SerializeField]
        private WgKeyCell AutoRun = null;
        [SerializeField]
        private WgKeyCell Jump = null;
        [SerializeField]
        private WgKeyCell Steal = null;
        [SerializeField]
        private WgKeyCell ShowHerb = null;
        /// <summary>
        /// This cell is filled by the SaveGame ID.
        /// </summary>
        [SerializeField]
        private WgKeyCell FastSave = null;
        [SerializeField]
        private WgKeyCell ScreenShot = null;
        [SerializeField]
        private WgKeyCell ShowCursor = null;
        [SerializeField]
        private WgKeyCell Ambush = null;
        [SerializeField]
        [Header("介面鍵")]
        private WgKeyCell System = null;
        [SerializeField]
        private WgKeyCell Main = null;
        [SerializeField]
        private WgKeyCell Team = null;
        [SerializeField]
        private WgKeyCell Skill = null;
        [SerializeField]
        private WgKeyCell Talent = null;
        [SerializeField]
        private WgKeyCell Map = null;
        [SerializeField]
        private WgKeyCell Alchemy = null;
        [SerializeField]
        private WgKeyCell Achievement = null;
        /// <summary>
        /// The shortcut cells are found by SkillShortcut1 to SkillShortcut6, with a lowercase c.
        /// The battle cells are found by OpenLearnedSkill, OpenInventory, BattleWaiting and
        /// BattleRest.
        /// </summary>
        [Header("戰鬥快捷鍵")]
        [SerializeField]
        private WgKeyCell SkillShortCut1 = null;
        [SerializeField]
        private WgKeyCell SkillShortCut2 = null;
        [SerializeField]
        private WgKeyCell SkillShortCut3 = null;
        [SerializeField]
        private WgKeyCell SkillShortCut4 = null;
        [SerializeField]
        private WgKeyCell SkillShortCut5 = null;
        [SerializeField]
        private WgKeyCell SkillShortCut6 = null;
        [SerializeField]
        private WgKeyCell BattleOpenSkill = null;
        [SerializeField]
        private WgKeyCell BattleOpenInventory = null;
        [SerializeField]
        private WgKeyCell BattleWait = null;
        [SerializeField]
        private WgKeyCell BattleRest = null;
        /// <summary>
        /// The D-pad and stick-press cells are found by IDs equal to their field names.
        /// </summary>
        [SerializeField]
        [Header("其他")]
        private WgKeyCell DpadUp = null;
        [SerializeField]
        private WgKeyCell DpadDown = null;
        [SerializeField]
        private WgKeyCell DpadLeft = null;
        [SerializeField]
        private WgKeyCell DpadRight = null;
        [SerializeField]
        private WgKeyCell LeftAnalogPress = null;
        [SerializeField]
        private WgKeyCell RightAnalogPress = null;

        /// <summary>
        /// Created anew on each SetKeys call and reused by later SetKey calls.
        /// </summary>
        private StringTableController StringTable;

        /// <summary>
        /// Handed to every cell that SetKey initialises. Set these before SetKeys, since cells
        /// subscribe the delegate value current at that time.
        /// </summary>
        public Action<string> onKeyClick;
        public Action<RectTransform> onKeySelect;

        public virtual void SetKeys(List<InputEventArgs> args)
        {
            StringTable = new StringTableController();
            // An empty list leaves every cell as it was.
            foreach (var item in args)
            {
                SetKey(item);
            }
        }

        /// <summary>
        /// WgKeyGroup.UpdateKey also calls this to refresh a single binding.
        /// </summary>
        public virtual void SetKey(InputEventArgs arg)
        {
            // The action text is looked up under KeyDesc_ plus the key, and the key's own string
            // form is shown when the lookup is null or empty. The key code works the same way with
            // the KeyName_ prefix. Example: KeyCode Space looks up KeyName_Space and falls back to
            // Space.
            var showKey = StringTable[$"KeyDesc_{arg.Key}"];
            if (showKey.IsNullOrEmpty())
            {
                showKey = $"{arg.Key}";
            }

            var showKeyCode = StringTable[$"KeyName_{arg.KeyCode}"];
            if (showKeyCode.IsNullOrEmpty())
            {
                showKeyCode = $"{arg.KeyCode}";
            }

            var cell = GetCell(arg.ID);
            if (cell != null)
            {
                cell.Init(arg.ID, arg.Key, showKey, arg.KeyCode, showKeyCode);
                // Each call adds the current onKeyClick and onKeySelect delegates to the cell's
                // callbacks.
                cell.onClick += onKeyClick;
                cell.onSelect += onKeySelect;
            }
        }

        private WgKeyCell GetCell(string KeyId)
        {
            // Matching uses the exact, case-sensitive string comparison of a C# switch. Most IDs
            // equal their field name. The default case returns null, so SetKey skips unknown IDs.
            switch (KeyId)
            {
                case "Up":
                    return this.Up;
                case "Down":
                    return this.Down;
                case "Left":
                    return this.Left;
                case "Right":
                    return this.Right;
                case "NumberUp":
                    return this.NumberUp;
                case "NumberDown":
                    return this.NumberDown;
                case "NumberLeft":
                    return this.NumberLeft;
                case "NumberRight":
                    return this.NumberRight;
                case "LB":
                    return this.LB;
                case "RB":
                    return this.RB;
                case "LT":
                    return this.LT;
                case "RT":
                    return this.RT;
                case "Confrim":
                    return this.Confirm;
                case "Cancel":
                    return this.Cancel;
                case "X":
                    return this.X;
                case "Y":
                    return this.Y;
                case "AddSpeed":
                    return this.AddSpeed;
                case "AutoRun":
                    return this.AutoRun;
                case "Jump":
                    return this.Jump;
                case "Steal":
                    return this.Steal;
                case "ShowHerb":
                    return this.ShowHerb;
                case "SaveGame":
                    return this.FastSave;
                case "ScreenShot":
                    return this.ScreenShot;
                case "ShowCursor":
                    return this.ShowCursor;
                case "Ambush":
                    return this.Ambush;
                case "System":
                    return this.System;
                case "Main":
                    return this.Main;
                case "Team":
                    return this.Team;
                case "Skill":
                    return this.Skill;
                case "Talent":
                    return this.Talent;
                case "Map":
                    return this.Map;
                case "Alchemy":
                    return this.Alchemy;
                case "Achievement":
                    return this.Achievement;
                case "SkillShortcut1":
                    return this.SkillShortCut1;
                case "SkillShortcut2":
                    return this.SkillShortCut2;
                case "SkillShortcut3":
                    return this.SkillShortCut3;
                case "SkillShortcut4":
                    return this.SkillShortCut4;
                case "SkillShortcut5":
                    return this.SkillShortCut5;
                case "SkillShortcut6":
                    return this.SkillShortCut6;
                case "OpenLearnedSkill":
                    return this.BattleOpenSkill;
                case "OpenInventory":
                    return this.BattleOpenInventory;
                case "BattleWaiting":
                    return this.BattleWait;
                case "BattleRest":
                    return this.BattleRest;
                case "DpadUp":
                    return this.DpadUp;
                case "DpadDown":
                    return this.DpadDown;
                case "DpadLeft":
                    return this.DpadLeft;
                case "DpadRight":
                    return this.DpadRight;
                case "LeftAnalogPress":
                    return this.LeftAnalogPress;
                case "RightAnalogPress":
                    return this.RightAnalogPress;
                default:
                    return null;
            }
        }
    }
}
