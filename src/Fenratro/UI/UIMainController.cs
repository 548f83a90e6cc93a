/*
 * Drives the main menu tab bar. It opens the team, skill, talent, quest map, alchemy and
 * achievement forms by tab index, and it pushes money, the in-game hour, per-tab new badges and
 * key hint cells to the view through its Action fields. Initialization subscribes to the player's
 * money property, the hourly clock and inventory additions. The finalizer detaches handlers inside
 * a try block and logs any exception. When a tab opens, the teammate index is carried over from
 * the previous teammate view, the key hint strip is rebuilt and badge callbacks are attached.
 * GetKeyHint must run before ShowKeyHint, which uses the parent and templates it stores.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.UI.Skill;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
    public class UIMainController: UIBaseTabController
    {
        #region Events
        /// <summary>
        /// 设置金钱
        /// </summary>
        public Action<string> SetMoney;
        /// <summary>
        /// 设置时间
        /// </summary>
        public Action<string> SetTime;
        /// <summary>
        /// 显示提示
        /// </summary>
        public Action<int, bool, string> ShowNewHint;
        /// <summary>
        /// 设置标签页可用状态
        /// </summary>
        public Action<int, bool> SetEnabledTab;
        /// <summary>
        /// 设置时间是否可用
        /// </summary>
        public Action<bool> SetTimeEnable;
        /// <summary>
        /// 刷新按键提示
        /// </summary>
        public Action RefreshKeyHint;
        #endregion

        #region Private Fields
        private Transform keyHintParent;
        private WgTipCell keyCell;
        private WgTipCell SKeyCell;
        /// <summary>
        /// Key hint lists by tab index. Entry -1 holds the keys shown on every tab, and entries 0
        /// to 5 follow the order of the type array.
        /// </summary>
        private Dictionary<int, List<Key>> keyHints;
        /// <summary>
        /// Last opened tab index, read by OpenHelp. It stays 0 until a tab opens.
        /// </summary>
        private int currentIndex;

        /// <summary>
        /// Badge text, set only by Initialization, so it is null before that call.
        /// </summary>
        private string newHintText;
        #endregion

        ~UIMainController()
        {
            // Unity只記錄解構子的例外, .NET則會結束程式 (GameData已換過時沒有玩家)
            try
            {
            Game.PlayData.Player.Data[Data.CharacterProperty.Money].PropertyChanged -= OnMoneyChanged;
            Game.Time.OnHour -= OnTimeChanged;

            UnregisterEvents();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public UIMainController(): base() 
        {
            // The -1 keys are drawn first on every tab, followed by the tab's own list. Tabs 3 to
            // 5 add nothing.
            keyHints = new Dictionary<int, List<Key>>
            {
                { -1,  new List<Key>{ Key.LB, Key.NumberLeft, Key.Confrim, Key.Cancel} },
                { 0,  new List<Key>{ Key.X, Key.Y} },
                { 1,  new List<Key>{ Key.X} },
                { 2,  new List<Key>{ Key.X} },
                { 3,  new List<Key>{ } },
                { 4,  new List<Key>{ } },
                { 5,  new List<Key>{ } },
            };
        }

        /// <summary>
        /// Array order defines tab indices 0 to 5, and keyHints and OpenHelp key on these same
        /// indices.
        /// </summary>
        protected override Type[] type => new Type[] 
        {
            typeof(UITeam),
            typeof(UISkill),
            typeof(UITalent),
            typeof(UIQuestMap),
            typeof(UIAlchemy),
            typeof(UIAchievement)
        };

        /// <summary>
        /// Loads the badge text and subscribes to money, hourly time and inventory additions. It
        /// then pushes the current money and hour so the view is filled without waiting for a
        /// change.
        /// </summary>
        public void Initialization()
        {
            newHintText = Game.Data.Get<StringTableItem>("UIQuestMapCellNew").StringValue;
            var telentData = Game.EntityManager.GetPlayerEntity().GetComponent<CharacterData>();
            telentData.Data[CharacterProperty.Money].PropertyChanged += OnMoneyChanged;
            // The 0 passed as the last value is ignored by OnMoneyChanged, which shows only the
            // current value.
            OnMoneyChanged(0, telentData.Data[CharacterProperty.Money]);
            Game.Time.OnHour += OnTimeChanged;
            OnTimeChanged();

            RegisterEvents();
        }

        private void RegisterEvents()
        {
            Game.PlayData.PlayerInventory.ItemAdded += PlayerInventory_ItemAdded;
        }

        private void UnregisterEvents()
        {
            Game.PlayData.PlayerInventory.ItemAdded -= PlayerInventory_ItemAdded;
        }

        /// <summary>
        /// On each addition, recounts every inventory entry flagged new and shows the team badge if
        /// any remain, or hides it otherwise.
        /// </summary>
        private void PlayerInventory_ItemAdded(object sender, EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            int tabIndex = (int)UITab.Team;
            bool isShow = GetNewItemCount() > 0;

            ShowNewHint?.Invoke(tabIndex, isShow, newHintText);
        }

        /// <summary>
        /// Runs before the old form closes, so the teammate shown there becomes the one the next
        /// teammate view starts on.
        /// </summary>
        protected override void SaveUIForm(UIForm uiForm)
        {
            if (uiForm is ITeammateView teammateView)
                currentTeammateIndex = teammateView.GetTeammateIndex();
        }

        protected override void OpenedUIForm(int tabIndex, UIForm uiForm)
        {
            // Updated for every form, with or without teammates, so help and key hints follow the
            // open tab.
            currentIndex = tabIndex;
            ShowKeyHint(tabIndex);

            if (uiForm is ITeammateView view)
            {
                view.SetTeammateIndex(currentTeammateIndex);

                // This local shadows the field and is looked up fresh, so these callbacks get text
                // even if Initialization has not run.
                string newHintText = Game.Data.Get<StringTableItem>("UIQuestMapCellNew").StringValue;
                // Registered each time a teammate view opens. A positive point count shows the
                // skill badge and zero or less hides it; either way the view refreshes its
                // character hint.
                view.OnSkillPointChanged((point) =>
                {
                    bool isShow = point > 0;
                    ShowNewHint?.Invoke((int)UITab.Skill, isShow, newHintText);

                    view.ShowHintOnCharacter();
                });
                view.OnTalentPointChanged((point) =>
                {
                    bool isShow = point > 0;
                    ShowNewHint?.Invoke((int)UITab.Talent, isShow, newHintText);

                    view.ShowHintOnCharacter();
                });
            }
        }

        /// <summary>
        /// Handles only forms that implement INewHintView. Each matching form gets a view-exit
        /// callback that clears or recomputes its own tab badge.
        /// </summary>
        protected override void HideNewHint(UIForm uiForm)
        {
            if (uiForm is INewHintView newHintView)
            {
                if (uiForm is UITeam uiTeam)
                {
                    uiTeam.OnViewExit(() =>
                    {
                        ShowNewHint?.Invoke((int)UITab.Team, false, string.Empty);
                    });
                }
                // The quest map and alchemy callbacks are attached only when new entries exist.
                // They clear those sets on exit, so OnTabsShown will not light the badges again.
                if (uiForm is UIQuestMap uiQuestMap && Game.PlayData.Quest.NewAcceptQuest.Count > 0)
                {
                    uiQuestMap.OnViewExit(() =>
                    {
                        ShowNewHint?.Invoke((int)UITab.QuestMap, false, string.Empty);
                        Game.PlayData.Quest.NewAcceptQuest.Clear();
                    });
                }

                if (uiForm is UIAlchemy uiAlchemy && Game.PlayData.NewFormulas.Count > 0)
                {
                    uiAlchemy.OnViewExit(() =>
                    {
                        ShowNewHint?.Invoke((int)UITab.Alchemy, false, string.Empty);
                        Game.PlayData.NewFormulas.Clear();
                    });
                }

                // The achievement badge is recomputed from the remaining new achievements on exit
                // rather than forced off, because that set is not cleared here.
                if (uiForm is UIAchievement uiAchievement)
                {
                    uiAchievement.OnViewExit(() =>
                    {
                        ShowNewHint?.Invoke((int)UITab.Achievement, 
                            Game.PlayData.NewAchievements.Count > 0, 
                            string.Empty);
                    });
                }
            }
        }

        private void OnMoneyChanged(int lastValue, Property property)
        {
            string money = property.Value.ToString();
            SetMoney?.Invoke(money);
        }

        private void OnTimeChanged()
        {
            // Converts the current hour through ChineseTime and shows its string form. This runs
            // once at subscription and again on every OnHour event.
            string time = ChineseTime.GetHour(Game.Time.CurrentTime.Hour).ToString();
            SetTime?.Invoke(time);
        }

        /// <summary>
        /// Stores the hint container and two cell templates: keyCell for single keys with a name
        /// and description, and keyCell2 for grouped keys drawn as an image plus description.
        /// </summary>
        public void GetKeyHint(Transform keyHintParent, WgTipCell keyCell, WgTipCell keyCell2)
        {
            this.keyHintParent = keyHintParent;
            this.keyCell = keyCell;
            this.SKeyCell = keyCell2;
        }

        /// <summary>
        /// Rebuilds the key hint strip. It destroys the existing WgTipCell objects under the
        /// parent, then adds cells for the shared -1 keys and then for the tab's keys, resolving
        /// each key against the current input device.
        /// </summary>
        public void ShowKeyHint(int tabIdx)
        {
            // GetComponentsInChildren skips inactive objects by default, so only active cells are
            // found and destroyed.
            var keys = keyHintParent.GetComponentsInChildren<WgTipCell>().ToList();
            foreach (var k in keys)
            {
                k.gameObject.Destroy();
            }

            Control control = Game.Input.CurrentInput;

            var refreshKeys = keyHints[-1];
            foreach (var key in refreshKeys)
            {
                KeyCode code = default;
                // Any input other than a joystick is treated as keyboard for the KeyCode lookup.
                if (control is JoystickControl)
                {
                    code = Game.Input.GetKeyCode<JoystickControl>(key);
                }
                else
                {
                    code = Game.Input.GetKeyCode<KeyboardControl>(key);
                }
                WgTipCell cell = null;

                string[] newKey = new string[2];
                // Grouped keys load a sprite named by newKey[0] and take their text from the
                // string table entry newKey[1]. For example, Key.LB loads
                // UI/Sprite/KeyHint/KeyName_LBRB.png and the KeyDesc_LBRB text.
                if (IsMultiControllKey(key, out newKey))
                {
                    cell = SKeyCell.Instantiate();
                    cell.transform.SetParent(keyHintParent, false);

                    cell.Image = Game.Resource.Load<Sprite>($"UI/Sprite/KeyHint/{newKey[0]}.png");
                    cell.Text_1 = string.Empty;
                    cell.Text_2 = (Game.Data.Get<StringTableItem>(newKey[1])?.StringValue ?? key.ToString());
                }
                else
                {
                    cell = keyCell.Instantiate();
                    cell.transform.SetParent(keyHintParent, false);

                    // When the table returns null for a KeyName_ or KeyDesc_ entry, the raw enum
                    // name is shown instead.
                    cell.Text_1 = (Game.Data.Get<StringTableItem>("KeyName_" + code)?.StringValue ?? code.ToString());
                    cell.Text_2 = (Game.Data.Get<StringTableItem>("KeyDesc_" + key)?.StringValue ?? key.ToString());
                }
                
                cell.gameObject.SetActive(true);
            }
            // RefreshKeyHint fires once after the shared keys and again after the tab keys, unless
            // the tab list is empty.
            RefreshKeyHint?.Invoke();

            // The dictionary indexer throws KeyNotFoundException for a tab index outside -1 to 5.
            var currentKeys = keyHints[tabIdx];
            if (currentKeys == null || currentKeys.Count <= 0)
                return;
            
            foreach (var key in currentKeys)
            {
                KeyCode code = default;
                if (control is JoystickControl)
                {
                    code = Game.Input.GetKeyCode<JoystickControl>(key);
                }
                else
                {
                    code = Game.Input.GetKeyCode<KeyboardControl>(key);
                }
                WgTipCell cell = null;

                string[] newKey = new string[2];
                if (IsMultiControllKey(key, out newKey))
                {
                    cell = SKeyCell.Instantiate();
                    cell.transform.SetParent(keyHintParent, false);

                    cell.Image = Game.Resource.Load<Sprite>($"UI/Sprite/KeyHint/{newKey[0]}.png");
                    cell.Text_1 = string.Empty;
                    cell.Text_2 = (Game.Data.Get<StringTableItem>(newKey[1])?.StringValue ?? key.ToString());
                }
                else
                {
                    cell = keyCell.Instantiate();
                    cell.transform.SetParent(keyHintParent, false);

                    cell.Text_1 = (Game.Data.Get<StringTableItem>("KeyName_" + code)?.StringValue ?? code.ToString());
                    cell.Text_2 = (Game.Data.Get<StringTableItem>("KeyDesc_" + key)?.StringValue ?? key.ToString());
                }

                cell.gameObject.SetActive(true);
            }
            RefreshKeyHint?.Invoke();
        }

        /// <summary>
        /// Recomputes every tab badge from current state and enables the time display unless the
        /// clock is locked. The skill and talent badges use the stored teammate index.
        /// </summary>
        public void OnTabsShown()
        {
            int index = (int)UITab.Team;
            bool isShow = GetNewItemCount() > 0;
            ShowNewHint?.Invoke(index, isShow, newHintText);

            index = (int)UITab.Skill;
            isShow = GetNewSkillPoint(currentTeammateIndex) > 0;
            ShowNewHint?.Invoke(index, isShow, newHintText);

            index = (int)UITab.Talent;
            isShow = GetNewTalentPoint(currentTeammateIndex) > 0;
            ShowNewHint?.Invoke(index, isShow, newHintText);

            index = (int)UITab.QuestMap;
            isShow = Game.PlayData.Quest.NewAcceptQuest.Count > 0;
            ShowNewHint?.Invoke(index, isShow, newHintText);

            index = (int)UITab.Alchemy;
            // Only new formulas whose value is not AlchemyType.Forge count, so forge recipes never
            // light this badge.
            isShow = (Game.PlayData.NewFormulas.CountIf((id) => id.Value != AlchemyType.Forge)) > 0;
            ShowNewHint?.Invoke(index, isShow, newHintText);

            index = (int)UITab.Achievement;
            isShow = Game.PlayData.NewAchievements.Count > 0;
            ShowNewHint?.Invoke(index, isShow, newHintText);

            SetTimeEnable?.Invoke(!Game.Time.IsLock);
        }

        private int GetNewItemCount()
        {
            var inventory = Game.PlayData.PlayerInventory;
            int count = 0;
            foreach (var i in inventory)
            {
                if (i.IsNew)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Walks the teammate data enumeration to the given position. It returns null when the
        /// index is negative or past the end.
        /// </summary>
        private CharacterData GetTeammateCharacterData(int teammateIndex)
        {
            IEnumerable<CharacterData> characters = Game.Teammates.GetAllData<CharacterData>();
            CharacterData data = null;
            int i = 0;
            foreach (var d in characters)
            {
                if (i == teammateIndex)
                {
                    data = d;
                    break;
                }
                i++;
            }
            return data;
        }

        private int GetNewSkillPoint(int teammateIndex)
        {
            CharacterData data = GetTeammateCharacterData(teammateIndex);

            // A missing teammate or skill tree counts as 0 points, which hides the badge.
            return data?.SkillTree?.CurrentActiveCount(-1) ?? 0;
        }

        private int GetNewTalentPoint(int teammateIndex)
        {
            CharacterData data = GetTeammateCharacterData(teammateIndex);

            return data?.TalentData?.NewPoint ?? 0;
        }

        /// <summary>
        /// 是否为多联合键
        /// </summary>
        private bool IsMultiControllKey(Key key, out string[] newKey)
        {
            // In the default case, newKey keeps two null entries.
            newKey = new string[2];
            switch (key)
            {
                case Key.NumberUp:
                case Key.NumberDown:
                case Key.NumberLeft:
                case Key.MouseRight:
                    newKey = new string[2]{"KeyName_NumberArrow","KeyDesc_NumberArrow"};
                    return true;

                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                case Key.Skill:
                case Key.Talent:
                case Key.Map:
                case Key.Alchemy:
                    newKey = new string[2]{"KeyName_Arrow","KeyDesc_Arrow"};
                    return true;
                case Key.LB:
                case Key.RB:
                    newKey = new string[2]{"KeyName_LBRB","KeyDesc_LBRB"};
                    return true;
                default:
                    return false;
            }
        }
        
        /// <summary>
        /// Chooses the help page from the last opened tab index, falling back to Game_Control for
        /// any index outside 0 to 5.
        /// </summary>
        public override void OpenHelp()
        {
            HelpCatalogType curCatalog = HelpCatalogType.Game_Control;
            switch (currentIndex)
            {
                case 0:
                    curCatalog = HelpCatalogType.Character_NormalProperty;
                    break;
                case 1:
                    curCatalog = HelpCatalogType.Skill_SkillMode;
                    break;
                case 2:
                    curCatalog = HelpCatalogType.Talent_TalentMode;
                    break;
                case 3:
                    curCatalog = HelpCatalogType.QuestMap_Map;
                    break;
                case 4:
                    curCatalog = HelpCatalogType.Game_Alchemy;
                    break;
                case 5:
                    curCatalog = HelpCatalogType.Game_Achievement;
                    break;
                default:
                    break;
            }
            Game.UI.ShowHelp(curCatalog);
        }
    }
}
