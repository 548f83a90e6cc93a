/*
 * Gameplay feedback actions for the flow system: each class is a node whose GetValue applies one
 * change to game state, such as NPC status, inventory, team stats, money, area friendliness,
 * unlocks, learned recipes, game time or quests. Most guard on Application.isPlaying and return
 * false early when a lookup fails, otherwise finishing with base.GetValue(). Shared state lives on
 * the static Game facade (PlayData, EntityManager, Teammates, Event, UI, Time), and several
 * actions record progress by running a SetBlackboardAction with a prefixed flag name. Players see
 * changes through HintEventArgs sent on Game.Event.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

using Newtonsoft.Json;

using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.UI;
using Fenratro.Battle;
using Fenratro.Utility;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.Flow.Battle;
using Fenratro.Controller;
using Fenratro.Resource;
using Fenratro.Features;
using static Fenratro.UI.UIHint;

namespace Fenratro.Flow
{
    /// <summary>
    /// Sets the interaction status on the NPC item returned by the inherited GetItem, then defers
    /// to the base action.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 互動狀態")]
    public class SetNpcStatusAction : SetNpcDefaultAction
    {
        [InputField("互動狀態")]
        public NpcStatus status;

        public override bool GetValue()
        {
            // Outside play mode the action does nothing and reports false.
            if (!Application.isPlaying)
                return false;

            var item = GetItem();
            // A missing item is not an error here; the base result is still returned.
            if (item != null)
            {
                // Status is written before InitialTargetComponent runs, so that call sees the new
                // status.
                item.Npc.CurrentStatus = status;
                item.InitialTargetComponent();
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"設定 NPC 互動狀態 為{status}";
        }
    }
    /// <summary>
    /// Equips a nickname on the character whose CharacterData is registered under the inherited
    /// npcId.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 預設稱號")]
    public class SetNpcNicknameAction : SetNpcDefaultAction
    {
        [InputField("稱號ID")]
        public string nicknameId;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;
            // An empty id cannot be looked up, so it is logged and rejected before touching the
            // entity manager.
            if (npcId.IsNullOrEmpty())
            {
                Logger.LogError($"NPCID不可為空值");
                return false;
            }

            CharacterData data = Game.EntityManager.GetComponent<CharacterData>(npcId);
            if (data == null)
            {
                Logger.LogError($"找不到ID = {npcId}的{nameof(CharacterData)}資料，是否填錯？");
                return false;
            }
            // nicknameId is passed through unchecked; this action does not verify the nickname
            // exists or is unlocked.
            data.Character.EquipNickName(nicknameId);

            return base.GetValue();
        }
    }
    /// <summary>
    /// Adds or removes an inventory item on the player by raising an InventoryItemEventArgs, then
    /// shows an inventory hint.
    /// </summary>
    [Description("動作/回饋/玩家/玩家增加或移除物品")]
    public class InventoryAction : GameAction
    {
        [InputField("Add = 增加, Remove = 移除", true)]
        public SetFlagAction.Method state = SetFlagAction.Method.Add;

        [InputField("物品 ID", true)]
        public string inventoryId;

        [InputField("數量", true)]
        public int count;

        /// <summary>
        /// Not serialized; code can preset a fully built InventoryEx here, which takes priority
        /// over inventoryId.
        /// </summary>
        [JsonIgnore]
        public InventoryEx itemEx;

        /// <summary>
        /// Returns null when no CharacterData is registered for the id, via the null-conditional
        /// access.
        /// </summary>
        protected Character GetCharacter(string id)
        {
            var data = Game.EntityManager.GetComponent<CharacterData>(id);
            return data?.Character;
        }

        public override bool GetValue()
        {
            var player = GetCharacter(GameConfig.PlayerTag);
            // Without a player character nothing is sent and the action reports false.
            if (player == null)
                return false;

            // Runs when either an id was configured or an InventoryEx was supplied; with neither,
            // only the base result is returned.
            if (!inventoryId.IsNullOrEmpty() || itemEx != null)
            {
                // The built InventoryEx is kept in the field, so later runs reuse it instead of
                // rebuilding from inventoryId.
                if (itemEx == null)
                {
                    itemEx = new InventoryEx
                    {
                        ItemId = inventoryId
                    };
                }

                var eventArgs = new InventoryItemEventArgs
                {
                    Character = player,
                    ItemEx = itemEx,
                    State = state,
                    Count = this.count
                };

                Game.Event.Send(eventArgs);

                // StateName is "Method" plus the enum's integer value, e.g. "Method0" when State's
                // underlying value is 0; the name comes from the resolved Item and may be null.
                var msg = new HintEventArgs
                {
                    Type = HintType.Inventory,
                    StateName = $"Method{(int)eventArgs.State}",
                    Value = $"{eventArgs.Count}",
                    StringName = itemEx.Item?.Name
                };
                Game.Event.Send(msg, true);
            }

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"{state} 物品編號 {inventoryId ?? "NULL"} {count} 個";
        }
    }
    /// <summary>
    /// Fully restores every teammate: HP and MP to their maximums and the Wounded, Injured and
    /// Poisoned values to zero.
    /// </summary>
    [Description("動作/回饋/玩家/隊伍休息(回復HP、MP和負面狀態等)")]

    public class TeamRecoverAction : GameAction
    {
        float fadeInTime = 0.5f;
        float fadeOutTime = 2;
        float delayTime = 0.5f;

        public override bool GetValue()
        {
            // Recovery runs inside the callback handed to Game.UI.Fade, so it happens when the
            // fade invokes it, not necessarily before GetValue returns.
            Game.UI.Fade(() =>
            {
                var allData = Game.Teammates.GetAllData<CharacterData>();
                // An empty or null team skips the loop.
                if (allData != null && allData.Count() > 0)
                {
                    foreach (var data in allData)
                    {
                        Recover(data);


                    }
                }
            });

            return base.GetValue();
        }

        void Recover(CharacterData data)
        {
            // Both Base and Extra are copied from the max property so the current value matches
            // the full maximum, e.g. MaxHP Base 100 and Extra 20 give HP 100 and 20.
            data.Data[CharacterProperty.HP].Base = data.Data[CharacterProperty.MaxHP].Base;
            data.Data[CharacterProperty.HP].Extra = data.Data[CharacterProperty.MaxHP].Extra;

            data.Data[CharacterProperty.MP].Base = data.Data[CharacterProperty.MaxMP].Base;
            data.Data[CharacterProperty.MP].Extra = data.Data[CharacterProperty.MaxMP].Extra;

            // Chained assignment zeroes Extra first, then Base, for each status ailment.
            data.Data[CharacterProperty.Wounded].Base = data.Data[CharacterProperty.Wounded].Extra = 0;
            data.Data[CharacterProperty.Injured].Base = data.Data[CharacterProperty.Injured].Extra = 0;
            data.Data[CharacterProperty.Poisoned].Base = data.Data[CharacterProperty.Poisoned].Extra = 0;

            Logger.LogError($"{data.Name}已回復");
        }
    }
    /// <summary>
    /// Changes one character property on the player, the non-player teammates, or both, using Add,
    /// Sub, Assign or Clear.
    /// </summary>
    [Description("動作/回饋/玩家/設定隊伍數值")]
    public class SetTeammatesPropertyAction : GameAction
    {
        public enum TargetType
        {
            [DisplayName("全體")]
            All,
            [DisplayName("玩家")]
            Player,
            [DisplayName("隊友 (不含玩家)")]
            Teammates
        }

        [InputField("對象")]
        public TargetType target;
        [InputField("屬性")]
        public CharacterProperty property;
        [InputField("修改方式\n(Add = 加, Sub = 減, Assign = 指定, Clear = 清為 0)")]
        public SetFlagAction.Method method;

        [InputField("數值")]
        public int value;

        /// <summary>
        /// Rebuilt by GetTargetList on every GetValue call.
        /// </summary>
        private List<Character> targetList;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;

            GetTargetList();
            if (targetList != null && targetList.Count > 0)
            {
                // Add keeps this initial value; Sub reuses it as -value; Assign and Clear
                // recompute it per target.
                var changeValue = value;
                foreach (var target in targetList)
                {
                    switch (method)
                    {
                        case SetFlagAction.Method.Sub:
                            changeValue = -value;
                            break;
                        case SetFlagAction.Method.Assign:
                            // Assign is turned into a delta against the current Base, e.g. value
                            // 50 with Base 30 adds 20; only Base is considered, not Extra.
                            changeValue = (value - target.Data[property].Base);
                            break;
                        case SetFlagAction.Method.Clear:
                            // Clear subtracts the current Base so Base lands on zero.
                            changeValue = -target.Data[property].Base;
                            break;
                    }

                    // Every mode ends in AddProperty with a delta rather than a direct write.
                    target.AddProperty(property, changeValue);
                }
            }

            return base.GetValue();
        }

        /// <summary>
        /// Collects teammates whose Id is not the player tag, so TargetType.All adds the player
        /// once from PlayData.Player and does not repeat it from the team list.
        /// </summary>
        private void GetTargetList()
        {
            var player = Game.PlayData.Player;
            List<Character> teammatesList = new List<Character>();
            var teammates = Game.Teammates.GetAllData<CharacterData>();
            foreach (var data in teammates)
            {
                var ch = data.Character;
                // Entries with no Character are skipped.
                if (ch != null && ch.Id != GameConfig.PlayerTag)
                {
                    teammatesList.Add(ch);
                }
            }

            targetList = new List<Character>();
            switch (target)
            {
                case TargetType.All:
                    targetList.Add(player);
                    targetList.AddRange(teammatesList);
                    break;
                case TargetType.Player:
                    targetList.Add(player);
                    break;
                case TargetType.Teammates:
                    targetList.AddRange(teammatesList);
                    break;
            }
        }
    }
    /// <summary>
    /// Adds Point to the NewPoint talent counter of every teammate's CharacterData; CharacterId is
    /// not read by GetValue.
    /// </summary>
    [Description("動作/回饋/角色/增加角色感悟點數")]
    public class AddTalentPoint : GameAction
    {
        [InputField("增加點數", true)]
        public int Point;
        [InputField("角色ID", true)]
        public string CharacterId = "Player";//2022.06.18確認沒有使用到

        public override bool GetValue()
        {
            foreach (var data in Game.Teammates.GetAllData<CharacterData>())
            {
                // Null entries in the team data are skipped.
                if (data != null)
                    data.TalentData.NewPoint += Point;
            }
            return base.GetValue();
        }
    }
    [Description("動作/回饋/角色/學習技能書")]
    public class LearnSkillBookAction : GameAction
    {
        [InputField("技能書 ID")]
        public string skillBookId;

        public override bool GetValue()
        {
            return base.GetValue();
        }
    }
    [Description("動作/回饋/角色/學習技能")]
    public class LearnSkillAction : GameAction
    {
        [InputField("技能 ID")]
        public string skillId;

        public override bool GetValue()
        {
            return base.GetValue();
        }
    }
    /// <summary>
    /// Adds a teammate by entity id when method is Add; every other method value removes.
    /// </summary>
    [Description("動作/回饋/角色/增加移除隊友")]
    public class TeammateAction : GameAction
    {
        [InputField("角色編號 Entity ID (Npc ID 或 Character ID)")]
        public string NpcId;
        [InputField("動作")]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            var teammate = Game.Teammates;
            switch (method)
            {
                case SetFlagAction.Method.Add:
                    var result = teammate.AddByEntityID(NpcId);
                    // AlreadyExists and OthersProblem end silently; only Full and Success give
                    // feedback.
                    switch (result)
                    {
                        case AddTeammateResult.AlreadyExists:
                        case AddTeammateResult.OthersProblem:
                            break;
                        case AddTeammateResult.Full:
                            Game.Event.Send(new HintEventArgs { Type = HintType.TeamFull });
                            break;
                        case AddTeammateResult.Success:
                            var action = new ResetNPCAction();
                            // On success a ResetNPCAction runs inside a screen fade, and the join
                            // hint uses the character's name.
                            Game.UI.Fade(() => { action.GetValue(); });

                            var chData = Game.EntityManager.GetComponent<CharacterData>(NpcId);
                            Game.Event.Send(new HintEventArgs { Type = HintType.TeammmateJoin, StringName = chData.Name });
                            break;
                    }
                    break;
                default:
                    // Removal tries the entity id first and falls back to treating NpcId as a
                    // character id.
                    bool isR = teammate.RemoveByEntityID(NpcId);
                    if (!isR)
                        isR = teammate.RemoveByCharacterID(NpcId);
                    if (isR)
                    {
                        var removedData = Game.EntityManager.GetComponent<CharacterData>(NpcId);
                        // Name lookup is null-conditional, so the hint can carry a null name.
                        Game.Event.Send(new HintEventArgs { Type = HintType.TeammmateLeave, StringName = removedData?.Name });
                    }
                    else
                        Logger.LogError("找不到 Npc Id 或 Character Id 為 " + NpcId + " 的腳色 !!");
                    break;
            }

            return base.GetValue();
        }
    }
    /// <summary>
    /// Adjusts the per-area friendliness value kept in PlayData.AreaFriendly.
    /// </summary>
    [Description("動作/回饋/遊戲參數/設定區域友好度")]
    public class SetAreaFriendlyAction : GameAction
    {
        [InputField("區域")]
        public Area area;
        [InputField("值")]
        public int value;
        [InputField("修改方式 ")]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;

            // A missing area is seeded with 0 so the compound updates below have a key, e.g. Sub 5
            // on an unseen area yields -5.
            if (!Game.PlayData.AreaFriendly.ContainsKey(area))
            {
                Game.PlayData.AreaFriendly.Add(area, 0);
            }

            switch (method)
            {
                case SetFlagAction.Method.Add:
                    Game.PlayData.AreaFriendly[area] += value;
                    break;
                case SetFlagAction.Method.Sub:
                    Game.PlayData.AreaFriendly[area] -= value;
                    break;
                case SetFlagAction.Method.Assign:
                    Game.PlayData.AreaFriendly[area] = value;
                    break;
                case SetFlagAction.Method.Clear:
                    Game.PlayData.AreaFriendly[area] = 0;
                    break;
            }

            Logger.Log($"區域友好度:{area.ToString()}   {Game.PlayData.AreaFriendly[area]}");

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"設定區域友好度 {area} {method} {value}";
        }

    }
    /// <summary>
    /// Changes the player's money Base with Add, Sub, Assign or Clear.
    /// </summary>
    [Description("動作/回饋/遊戲參數/設定遊戲金錢")]
    public class SetMoneyAction : GameAction
    {
        [InputField("值")]
        public int value;
        [InputField("修改方式 ")]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;

            var game = Game.PlayData;
            var amount = value;
            switch (method)
            {
                case SetFlagAction.Method.Add:
                    // Add goes through a MoneyGet event first and then adds eventArg.Count as read
                    // after OnEvent, so handlers of that event can change the amount; the other
                    // modes write Base directly without an event.
                    InventoryItemEventArgs eventArg = new InventoryItemEventArgs { Count = amount };
                    game.OnEvent(BattleEventType.MoneyGet, new object[] { eventArg });
                    game.Player.Data[CharacterProperty.Money].Base += eventArg.Count;
                    break;
                case SetFlagAction.Method.Sub:
                    game.Player.Data[CharacterProperty.Money].Base -= amount;
                    break;
                case SetFlagAction.Method.Assign:
                    game.Player.Data[CharacterProperty.Money].Base = amount;
                    break;
                case SetFlagAction.Method.Clear:
                    game.Player.Data[CharacterProperty.Money].Base = 0;
                    break;
            }
            // Returns true in play mode for every method, without consulting base.GetValue().
            return true;
        }

        public override string ToString()
        {
            return $"設定遊戲金錢 {method} {value}";
        }
    }
    /// <summary>
    /// Unlocks a nickname once: marks the data item available and new, records its id in
    /// PlayData.AvailableNicknames, and shows a hint.
    /// </summary>
    [Description("動作/回饋/遊戲參數/稱號解鎖")]
    public class UnlockNickname : GameAction
    {
        [InputField("稱號ID")]
        public string id;

        public override bool GetValue()
        {
            if (!this.id.IsNullOrEmpty())
            {
                var nickname = Game.Data.Get<NicknameItem>(this.id);
                if (nickname != null)
                {
                    // A nickname already listed is logged and reported false, so repeat runs
                    // change nothing.
                    if (Game.PlayData.AvailableNicknames.Exists(id => id == nickname.Id))
                    {
                        Logger.LogError("稱號" + nickname.Id + "." + nickname.Name + "已經解鎖過了！");
                        return false;
                    }

                    nickname.isAvailable = true;
                    nickname.isNew = true;
                    Game.PlayData.AvailableNicknames.Add(nickname.Id);

                    Game.Event.Send(new HintEventArgs
                    {
                        Type = HintType.NicknameUnlocked,
                        StringName = nickname.Name
                    });

                    // Success returns true directly; only an empty id or an unknown nickname falls
                    // through to the base result.
                    return true;
                }
            }

            return base.GetValue();
        }
    }
    /// <summary>
    /// Unlocks a teleporter once by marking the data item available and adding its id to
    /// PlayData.AvailableTeleporters, with a log line instead of a hint.
    /// </summary>
    [Description("動作/回饋/遊戲參數/傳送點解鎖")]
    public class UnlockTeleporter : GameAction
    {
        [InputField("傳送點 ID")]
        public string id;

        public override bool GetValue()
        {
            if (!string.IsNullOrEmpty(this.id))
            {
                var tele = Game.Data.Get<TeleporterItem>(this.id);
                if (tele != null)
                {
                    // An already recorded teleporter is logged and reported false.
                    if (Game.PlayData.AvailableTeleporters.Exists(id => id == tele.Id))
                    {
                        Logger.LogError("傳送點" + tele.Id + "." + tele.Name + "已經解鎖過了");
                        return false;
                    }

                    tele.isAvailable = true;
                    Game.PlayData.AvailableTeleporters.Add(tele.Id);
                    Logger.Log($"解鎖傳送點: {tele.Name}");

                    return true;
                }
            }

            return base.GetValue();
        }
    }
    /// <summary>
    /// Unlocks an area by assigning 1 to the blackboard flag "Area_" plus the area item's Id, e.g.
    /// "Area_A1" for Id "A1".
    /// </summary>
    [Description("動作/回饋/遊戲參數/區域解鎖")]
    public class UnlockArea : GameAction
    {
        [InputField("解鎖的區域ID")]
        public string areaId;

        public override bool GetValue()
        {
            var areaItem = Game.Data.Get<AreaItem>(areaId);
            // An unknown area id is logged and reported false before any flag is written.
            if (areaItem == null)
            {
                Logger.LogError($"區域ID：{areaId}不存在");
                return false;
            }

            var flagName = "Area_" + areaItem.Id;
            var action = new SetBlackboardAction()
            {
                flagName = flagName,
                method = SetFlagAction.Method.Assign,
                value = 1
            };
            action.GetValue();

            Logger.Log($"解鎖區域：{areaItem.Name}");
            return base.GetValue();
        }
    }
    /// <summary>
    /// Advances game time forward hour by hour until the clock reaches the requested hour, and
    /// signals Completed when done, so it can be run as a scheduled IRunnable.
    /// </summary>
    [Description("動作/回饋/遊戲參數/設定遊戲時間(可排程)")]
    public class ChangeTimeAction : GameAction, IRunnable
    {
        [InputField("小時")]
        public int hour;

        /// <summary>
        /// Invoked once Addhour finishes stepping; not serialized.
        /// </summary>
        [JsonIgnore]
        public Action Completed { get; set; }

        public override bool GetValue()
        {
            var doCommand = Game.Time;
            if (doCommand != null)
            {
                var curHour = doCommand.CurrentTime.Hour;
                // The hour difference wraps once by 24, e.g. target 6 at current 22 gives -16,
                // then 8 hours; same hour gives 0, so no time passes.
                var n = hour - curHour;

                if (n < 0)
                    n += 24;
                // The buffer values are set with the same hour count before the time is advanced.
                Game.PlayData.SetAllNormalBufferValue(n);
                // Addhour is async void, so GetValue returns before the hours finish.
                Addhour(doCommand, n);
            }

            return base.GetValue();
        }

        /// <summary>
        /// Adds one hour per step with an awaited 0.1f between steps, then calls OnComplete; with n
        /// of 0 it completes at once.
        /// </summary>
        async void Addhour(ITimeSystem time, int n)
        {
            for (int i = 0; i < n; i++)
            {
                time.AddHours(1);
                await 0.1f;
            }
            OnComplete();
        }

        public void OnComplete()
        {
            Completed?.Invoke();
        }

        public void Pause()
        {

        }

        public void Resume()
        {

        }

        /// <summary>
        /// Scheduling entry point; runs the whole action through GetValue.
        /// </summary>
        public void Start()
        {
            GetValue();
        }

        public void Stop()
        {

        }

        public override string ToString()
        {
            return $"設定時間為 {hour} 點";
        }
    }
    /// <summary>
    /// Locks or unlocks the game clock and mirrors the state on the compass UI.
    /// </summary>
    [Description("動作/回饋/遊戲參數/鎖定／解鎖遊戲時間")]
    public class FreezeTimeAction : GameAction
    {
        [InputField("是否鎖定")]
        public bool isFreeze;

        public override bool GetValue()
        {
            // PlayData.TimeFreezed records the setting alongside the live Game.Time flags.
            Game.PlayData.TimeFreezed = isFreeze;
            if (isFreeze)
            {
                // Freezing disables the clock before locking it, and unfreezing unlocks before
                // re-enabling it, so the two flags are set in mirror order.
                Game.Time.Enabled = false;
                Game.Time.IsLock = isFreeze;
            }
            else
            {
                Game.Time.IsLock = false;
                Game.Time.Enabled = true;
            }

            var compass = Game.UI.Get<UICompass>();
            // The compass is only updated when the UI lookup returns a live object.
            if (compass)
                compass.SetTimeEnable(!isFreeze);
            return base.GetValue();
        }

        public override string ToString()
        {
            return (!isFreeze ? "解除" : string.Empty) + "鎖定時間";
        }
    }
    /// <summary>
    /// Learns a medicine recipe: sets the "Drug_" plus formulaId blackboard flag to 1, shows a hint
    /// with the product's item name, and records the recipe in NewFormulas as Drug.
    /// </summary>
    [Description("動作/回饋/生產/學會醫術配方")]
    public class LearnDrugFormulaAction : GameAction
    {
        [InputField("藥方ID")]
        public string formulaId;

        public override bool GetValue()
        {
            var item = Game.Data.Get<AlchemyFormulaItem>(formulaId);
            // An unknown formula id is logged and reported false before any flag is set.
            if (item == null)
            {
                Logger.LogError($"醫術配方{formulaId}不存在");
                return false;
            }

            string flagName = "Drug_" + formulaId;
            new SetBlackboardAction()
            {
                flagName = flagName,
                method = SetFlagAction.Method.Assign,
                value = 1
            }.GetValue();

            // The hint names the product item of the formula, which is null if that item is not
            // found.
            var itemName = Game.Data.Get<InventoryItem>(item.ItemId)?.Name;
            Game.Event.Send(new HintEventArgs
            {
                Type = HintType.LearnDrug,
                StringName = itemName,
            });

            Game.PlayData.NewFormulas.Add(formulaId, AlchemyType.Drug);

            return base.GetValue();
        }
    }
    /// <summary>
    /// Learns a cooking recipe the same way as the medicine action, with the "Cook_" flag prefix,
    /// the LearnCook hint and type Cook.
    /// </summary>
    [Description("動作/回饋/生產/學會烹飪配方")]
    public class LearnCookFormulaAction : GameAction
    {
        [InputField("食譜ID")]
        public string formulaId;
        public override bool GetValue()
        {
            var item = Game.Data.Get<AlchemyFormulaItem>(formulaId);
            if (item == null)
            {
                Logger.LogError($"烹飪配方{formulaId}不存在");
                return false;
            }

            string flagName = "Cook_" + formulaId;
            new SetBlackboardAction()
            {
                flagName = flagName,
                method = SetFlagAction.Method.Assign,
                value = 1
            }.GetValue();

            var itemName = Game.Data.Get<InventoryItem>(item.ItemId)?.Name;
            Game.Event.Send(new HintEventArgs
            {
                Type = HintType.LearnCook,
                StringName = itemName,
            });

            Game.PlayData.NewFormulas.Add(formulaId, AlchemyType.Cook);

            return base.GetValue();
        }
    }
    /// <summary>
    /// Learns a forge recipe from ForgeItem data with the "Forge_" flag prefix, using the forge
    /// item's own name in the hint.
    /// </summary>
    [Description("動作/回饋/生產/學會鍛造配方")]
    public class LearnForgeFormulaAction : GameAction
    {
        [InputField("配方ID")]
        public string forgeId;
        public override bool GetValue()
        {
            var item = Game.Data.Get<ForgeItem>(forgeId);
            if (item == null)
            {
                Logger.LogError($"鍛造配方{forgeId}不存在");
                return false;
            }

            string flagName = "Forge_" + forgeId;
            new SetBlackboardAction()
            {
                flagName = flagName,
                method = SetFlagAction.Method.Assign,
                value = 1
            }.GetValue();

            Game.Event.Send(new HintEventArgs
            {
                Type = HintType.LearnForge,
                StringName = item.Name,
            });

            Game.PlayData.NewFormulas.Add(forgeId, AlchemyType.Forge);

            return base.GetValue();
        }
    }
    /// <summary>
    /// Raises a QuestEventArgs carrying questId and the chosen QuestEventType; what happens to the
    /// quest depends on that event's handlers.
    /// </summary>
    [Description("動作/回饋/任務")]
    public class GivenQuestAction : GameAction
    {
        [InputField("任務 ID", true)]
        public string questId;

        [InputField("動作", true)]
        public QuestEventType type;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
                return false;

            // An empty quest id sends nothing and reports false.
            if (string.IsNullOrEmpty(questId))
                return false;

            var eventArgs = new QuestEventArgs()
            {
                QuestId = questId,
                Type = type,
            };

            Game.Event.Send(eventArgs);

            return base.GetValue();
        }

        public override string ToString()
        {
            return $"任務 {questId ?? "NULL"}, 動作 {type}";
        }
    }
}
