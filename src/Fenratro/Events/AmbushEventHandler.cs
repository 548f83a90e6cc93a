/*
 * Handles an ambush attempt on an NPC entity. It rejects targets that cannot be ambushed, builds a
 * two-line exchange between the player and the target, and sends it as a talk event. The battle
 * and all of its side effects live in a callback that goes with the talk event. That callback is
 * null when the player out-levels the target by more than 10, so that case ends in dialogue only.
 * One BattleConfig is built in the constructor and reused for every ambush; only the enemy NPC id
 * is rewritten on each call.
 */
using System;
using Artemis;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Events
{
    public class AmbushEventHandler : IEventListener<AmbushEventArgs>
    {
        /// <summary>
        /// Read only for the player's Madness value, which picks the player's line.
        /// </summary>
        private readonly GameData playData;

        /// <summary>
        /// Shared across calls; its single enemy entry at index 0 is overwritten each time the
        /// callback runs.
        /// </summary>
        BattleConfig config;

        public AmbushEventHandler(GameData playData)
        {
            this.playData = playData;

            config = new BattleConfig
            {
                Id = nameof(AmbushEventHandler),
                PlayerUnitSettingType = PlayerUnitSettingType.Custom,
                CanEscape = true,
                ContinueGameWhenLose = false,
                IsDropItemManually = false,
                IsAmbush = true,
                Radius = 20f,
                IncludeAroundUnit = false,
            };
            // The player side is one entry keyed by the player tag.
            config.PlayerUnitSetting.Add(
                new BattleUnitInfo()
                {
                    NpcId = GameConfig.PlayerTag,
                    UseCustomPosition = false,
                    UnitParty = Party.Player
                });
            // There is exactly one enemy slot, and its NpcId is filled in with the target's id
            // just before the battle starts.
            config.CreateUnitInfo.Add(
                new BattleUnitInfo()
                {
                    UseCustomPosition = false,
                    UnitParty = Party.Enemy
                });
        }

        public void OnEvent(AmbushEventArgs e)
        {
            Entity entity = e.TargetEntity;
            CharacterData charData = entity.GetComponent<CharacterData>();
            NpcObjectComponent objComp = entity.GetComponent<NpcObjectComponent>();

            if (entity == null) { return; }
            if (charData == null) { return; }

            // 不是伏擊可能性的角色
            if ((int)charData.CreatureType >= 1 && 
                (int)charData.CreatureType <= 109) { return; }

            // A target with no NPC record, or one that is dead, cannot be ambushed.
            if (objComp == null || objComp.Npc == null) { return; }
            if (objComp.Npc.CurrentStatus == NpcStatus.Dead) { return; }

            // flag 檢查
            if (objComp.Npc.Flag.ContainsKey("f_TodayDontAmbush") &&
                objComp.Npc.Flag["f_TodayDontAmbush"] != 0) { return; }

            // Runs only if the talk event invokes its callback; nothing below changes game state
            // until then.
            Action ret = () => {

                config.CreateUnitInfo[0].NpcId = entity.GetComponent<NpcObjectComponent>().Npc.Id;
                BattleAction action = new BattleAction();
                action.config = config;
                action.battleConfigId = nameof(AmbushEventHandler);
                action.isAmbush = true;
                action.GetValue();

                // f_Ambushed counts ambushes of this NPC and starts at 0 if absent.
                // f_TodayDontAmbush is set to 1 so that the flag check above rejects further
                // ambushes of this NPC.
                var flags = objComp.Npc.Flag;

                if (!flags.ContainsKey("f_Ambushed"))
                {
                    flags.Add("f_Ambushed", 0);
                }
                flags["f_Ambushed"]++;

                if (!flags.ContainsKey("f_TodayDontAmbush"))
                {
                    flags.Add("f_TodayDontAmbush", 0);
                }
                flags["f_TodayDontAmbush"] = 1;

                SetNpcFlagAction setFlagAct = new SetNpcFlagAction()
                {
                    npcId = objComp.Npc.Id,
                    flagName = "f_TodayDontAmbush",
                    value = 0,
                    method = SetFlagAction.Method.Assign
                };
                // Registers with the game time system, under the NPC's id, an assignment that sets
                // f_TodayDontAmbush back to 0, lifting the block set above.
                Game.Time.Register(objComp.Npc.Id, setFlagAct, 1, 0);

                // 主角道德
                int moralDeta = charData.Data[CharacterProperty.Moral].Value >= 0 ? -1 : 1;
                SetNpcPropertyAction setNpcPropAct = new SetNpcPropertyAction()
                {
                    npcId = GameConfig.PlayerTag,
                    prop = CharacterProperty.Moral,
                    value = moralDeta,
                    method = SetFlagAction.Method.Add
                };
                setNpcPropAct.GetValue();

                // 伏擊成就次數
                SetAchievementAction setAchievementAct = new SetAchievementAction()
                {
                    mode = AchievementMode.Total,
                    flagName = GameConfig.TotalAchievementTitle + "Ambush",
                    method = SetFlagAction.Method.Add,
                    value = 1
                };
                setAchievementAct.GetValue();
            };

            // A player Madness of 0 or more picks TalkAmbushPlayer1, and a negative value picks
            // TalkAmbushPlayer2.
            string playerMsg = playData.Player.Data[CharacterProperty.Madness].Value >= 0 ?
                Game.Data.GetString("TalkAmbushPlayer1") : Game.Data.GetString("TalkAmbushPlayer2");
            NpcTalkItem player = new NpcTalkItem
            {
                Id = "Ambush1",
                TalkID = "0",
                Message = playerMsg,
            };


            string enemyMsg = string.Empty;
            bool escape = false;

            // A level gap over 10 makes the target flee. For example, player level 25 against
            // target level 14 gives a gap of 11, so the Npc3/Npc4 lines are used and escape is
            // true; a gap of exactly 10 still leads to battle.
            if (Game.PlayData.Player.Level - charData.Level > 10)
            {
                enemyMsg = charData.Data[CharacterProperty.Madness].Value >= 0 ?
                    Game.Data.GetString("TalkAmbushNpc3") : Game.Data.GetString("TalkAmbushNpc4");
                escape = true;
            }
            else
            {
                enemyMsg = charData.Data[CharacterProperty.Madness].Value >= 0 ?
                    Game.Data.GetString("TalkAmbushNpc1") : Game.Data.GetString("TalkAmbushNpc2");
                escape = false;
            }

            NpcTalkItem enemy = new NpcTalkItem
            {
                Id = "Ambush2",
                TalkID = objComp.Npc.Id,
                Message = enemyMsg,
            };
            // The player speaks first, and the target's line follows.
            player.NextDialog = enemy;

            Game.Event.Send<TalkEventArgs>(new TalkEventArgs { TalkItem = player, CallBack = escape ? null : ret });
        }

        /// <summary>
        /// Non-generic entry point; it forwards to the typed handler through an as-cast.
        /// </summary>
        public void OnEvent(EventArgs e)
        {
            OnEvent(e as AmbushEventArgs);
        }
    }

    public class AmbushEventArgs : EventArgs
    {
        public Entity TargetEntity { get; set; }
    }
}
