/*
 * Defines flow-graph action nodes that change game state when the graph runs them. Most nodes act
 * in GetValue, which resolves a target by id through Game.EntityManager or GetEntity, sometimes
 * falls back to a graph variable from Graph.GetVariable, applies its change, and returns
 * base.GetValue(). The create/remove nodes act in Create and Remove instead, and map their
 * positions through the movie point returned by GetMoviePoint. Many nodes return false early
 * outside play mode. Persistent effects go to Game.PlayData, Game.Blackboard, the main FSM and
 * Game.Event, and several nodes cache loaded data in [JsonIgnore] fields that last between runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Artemis;
using Fenratro.Features;
using Fenratro.UI;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;
using Fenratro.Battle;
using Fenratro.Events;
using Fenratro.Components;
using Fenratro.Data.Converter;

namespace Fenratro.Flow
{
    #region Entity創造和刪除
    /// <summary>
    /// Places, repositions or spawns an event cube entity described by an EventCubeItem. Remove
    /// hides the entity by moving it to the origin rather than destroying it.
    /// </summary>
    [Description("動作/全域設定/創造或移除指定物件")]
    public class CreateRemoveObjectAction : CreateRemoveAction
    {
        /// <summary>
        /// When false, Create ignores position and eular and places the cube 1.2 units in front of
        /// the player, using the player's rotation.
        /// </summary>
        [InputField("是否指定位置(不指定位置出現在玩家前方)", true)] public bool isSetPosition;
        /// <summary>
        /// Euler angles in degrees. When a movie point exists they are turned into that point's
        /// space before use.
        /// </summary>
        [InputField("角度", true)] public Vector3 eular;

        /// <summary>
        /// Resolves the item and the final pose, clears any blackboard entry keyed by the item Id,
        /// then moves an existing entity or creates a new one.
        /// </summary>
        protected override void Create()
        {
            EventCubeItem item = Game.Data.Get<EventCubeItem>(id);
            if (item == null)
            {
                Logger.LogError("EventCubeItem沒有這個Id" + id);
                return;
            }

            // Without a movie point, position and eular are used as world values.
            Vector3 setPos = this.position;
            Vector3 eu = this.eular;
            Transform moviePoint;
            if ((moviePoint = GetMoviePoint()) != null)
            {
                // The offset is rotated into the movie point's frame. Example: a point at (10,0,0)
                // turned 90° about Y with position (0,0,2) gives a rotated offset of (2,0,0), so
                // setPos is (12,0,0).
                var newPos = moviePoint.rotation * this.position;
                setPos = moviePoint.position + newPos;

                // The Euler vector is rotated like a direction and then added to the point's local
                // Euler angles.
                var newEu = moviePoint.rotation * this.eular;
                eu = moviePoint.localEulerAngles + newEu;
            }

            Vector3 pos = item.Position;
            if (isSetPosition)
            {
                pos = setPos;
            }
            else
            {
                GameObject player = Game.PlayerFSM.Player;
                // Example: a player at the origin facing +Z yields (0,0,1.2).
                pos = player.transform.position + player.transform.forward * 1.2f;
                eu = player.transform.localEulerAngles;
            }

            // 確保移過圖上沒有 Id 以免 Index 過不去
            if (((Dictionary<string, object>)Game.Blackboard.EntryList()).ContainsKey(item.Id))
            {
                Game.Blackboard.RemoveEntry(item.Id);
            }

            // If an entity with this id already has a PositionComponent, it is moved in place, so
            // a repeated Create never spawns a second cube. Forward comes from the Euler angles;
            // for example, (0,90,0) gives (1,0,0).
            PositionComponent com = Game.EntityManager.GetComponent<PositionComponent>(id);
            if (com != null)
            {
                com.Position = pos;
                com.Forward = Quaternion.Euler(eu) * Vector3.forward;
            }
            else
            {
                // Otherwise a new EVENT_CUBE entity is built from the item data at the computed
                // pose.
                Game.EntityManager.CreateEntity(EntityType.EVENT_CUBE, item, pos, eu);
            }
        }

        /// <summary>
        /// Only the PositionComponent is touched. An entity without one is logged and left where it
        /// is.
        /// </summary>
        protected override void Remove()
        {
            var entity = Game.EntityManager.GetEntity(id);

            if (entity == null)
            {
                Logger.LogError("EventCubeItem沒有這個Id" + id);
                return;
            }

            var pos = entity.GetComponent<PositionComponent>();
            if (pos != null)
            {
                pos.Position = Vector3.zero; //真正的Destory會有時間，所以採用下面的方式較保險
            }
            else
            {
                Logger.LogError("pos == null " + id);
            }
        }

        /// <summary>
        /// Shows "NULL" when id is null, so the editor label never throws.
        /// </summary>
        public override string ToString()
        {
            return state + " EventBox編號 " + (id ?? "NULL");
        }
    }
    
    /// <summary>
    /// Loads a prefab by resource path (id), instantiates it at a pose relative to the movie point
    /// when there is one, and optionally destroys it after timeout. Dispose tears down both the
    /// timer and the instance.
    /// </summary>
    [Description("動作/全域設定/創造或移除 Prefab")]
    public class CreateRemovePrefabAction : CreateRemoveAction, IDisposable
    {
        [InputField("旋轉角度", false)] public Vector3 rotation;
        /// <summary>
        /// A value of 0 or less creates no timer, so the instance then stays until Dispose runs.
        /// </summary>
        [InputField("存在時間 (不填會等到 Movie 結束後自己砍掉)", false)] public float timeout = 10;
        
        /// <summary>
        /// Runtime-only handle, kept so Dispose can stop a pending destroy.
        /// </summary>
        [JsonIgnore] private Utility.Timer timer;

        /// <summary>
        /// Logs and returns without instantiating when the resource cannot be loaded.
        /// </summary>
        protected override void Create()
        {
            var res = Game.Resource.Load<GameObject>(id);
            if (res == null)
            {
                Logger.LogError("找不到 Prefab，" + id);
                return;
            }

            // if any parent of base is movie, change transform
            var pos = this.position;
            var rot = this.rotation;
            var moviePoint = GetMoviePoint();
            if (moviePoint != null)
            {
                // position = point.pos + point.rot * position
                pos = moviePoint.position + moviePoint.rotation * this.position;
                // Rotation is composed the same way as in CreateRemoveObjectAction: the point's
                // local Euler angles plus the rotated offset angles.
                rot = moviePoint.localEulerAngles + moviePoint.rotation * this.rotation;
            }
            
            // The instance is stored in gameObject so that DestroyObject and Dispose can reach it
            // later.
            gameObject = res.Instantiate();
            gameObject.transform.position = pos;
            gameObject.transform.forward = Quaternion.Euler(rot) * Vector3.forward;
            
            if (timeout > 0f)
            {
                // After timeout the timer calls DestroyObject on whatever gameObject holds at that
                // moment.
                timer = new Utility.Timer(timeout, DestroyObject);
                timer.Start();
            }
        }

        /// <summary>
        /// Uses Unity's overloaded null check, so an instance that has already been destroyed is
        /// skipped.
        /// </summary>
        private void DestroyObject()
        {
            if (gameObject != null)
            {
                gameObject.Destroy();
            }
        }
        
        /// <summary>
        /// Stops the timer before destroying, so a pending callback cannot fire afterwards.
        /// Clearing timer also makes a second Dispose skip the Stop call.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            
            DestroyObject();
        }
    }
    #endregion

    #region 整理Entity

    /// <summary>
    /// Resets every NPC that the culler currently reports at the NpcVisible level.
    /// </summary>
    [Description("動作/全域設定/整理NPC")]
    public class ResetNPCAction : GameAction
    {
        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            // The two filters drop entries with no owner or no NpcObjectComponent, so only live
            // NPC owners are reset.
            foreach (var culling in Game.Culler.Query(CullingLevel.NpcVisible).Where(t => t.Owner != null)
                .Where(t => t.Owner.GetComponent<NpcObjectComponent>() != null))
            {
                culling.Owner.GetComponent<NpcObjectComponent>()?.ObjectReset();
            }

            return base.GetValue();
        }
    }

    /// <summary>
    /// Same pattern as ResetNPCAction, but resets EventCubeObjectComponent owners. It also queries
    /// the NpcVisible culling level.
    /// </summary>
    [Description("動作/全域設定/整理EventCube物件")]
    public class ResetEventBoxAction : GameAction
    {
        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            foreach (var culling in Game.Culler.Query(CullingLevel.NpcVisible).Where(t => t.Owner != null)
                .Where(t => t.Owner.GetComponent<EventCubeObjectComponent>() != null))
            {
                culling.Owner.GetComponent<EventCubeObjectComponent>()?.ObjectReset();
            }

            return base.GetValue();
        }
    }

    

    /// <summary>
    /// Resets event cubes first, then NPCs, and ignores both results.
    /// </summary>
    [Description("動作/全域設定/整理NPC 和 EventCube")]
    public class ResetCullingAction : GameAction
    {
        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            new ResetEventBoxAction().GetValue();
            new ResetNPCAction().GetValue();
            return base.GetValue();
        }
    }

    /// <summary>
    /// Recomputes the current behaviour of each listed NPC.
    /// </summary>
    [Description("動作/全域設定/整理指定NPC作息")]
    public class UpdateNPCBehaviorAction : GameAction   
    {
        /// <summary>
        /// Comma-separated, with no trimming. For example, "a, b" looks up "a" and " b".
        /// </summary>
        [InputField("NPC ID (複數用,隔開)", false)] public string npcId;

        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;

            // An empty list returns false without calling base.GetValue().
            if (npcId.IsNullOrEmpty()) return false;
            var split = npcId.Split(',');
            foreach (var eachId in split)
            {
                var behavior = Game.EntityManager.GetComponent<NpcObjectComponent>(eachId);
                // An id with no NpcObjectComponent is logged and skipped, and the rest of the list
                // is still processed.
                if (behavior == null)
                {
                    Logger.Log(eachId + "找不到NPCObjectComponent");
                    continue;
                }
                behavior.UpdateBehavior();
            }

            return base.GetValue();
        }
    }
    #endregion

    /// <summary>
    /// Gives an entity's object a Rigidbody so physics moves it, and removes that Rigidbody again
    /// after 10 through a timer.
    /// </summary>
    [Description("動作/全域設定/物理運算")]
    public class PhysicalAction : GameAction
    {
        [InputField("物件Id")] public string id;
        [JsonIgnore] protected Entity entity;

        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            
            // Looks up the id first and falls back to the Entity stored in the graph.
            var ent = Game.EntityManager.GetEntity(id);

            if (ent == null)
            {
                ent = Graph?.GetVariable<Entity>();
            }

            // A missing entity is only logged, and the node still returns base.GetValue().
            if (ent == null)
            {
                Logger.LogError("找不到 " + id + " 的 Enity !!");
            }
            else
            {
                var go = ent.GetBaseComponent<ObjectComponent>().Object;
                var rigidbody = go.AddComponentIfNotExist<Rigidbody>();

                // The callback checks go with Unity's null semantics, so an object destroyed in
                // the meantime is logged instead of touched.
                new Utility.Timer(10, () =>
                {
                    if (go != null)
                        UnityEngine.Object.Destroy(rigidbody);
                    else
                        Logger.Log("物件已經移除了");
                }).Start();
            }

            return base.GetValue();
        }
    }

    /// <summary>
    /// Opens the notice UI and autosaves only if a notice was returned.
    /// </summary>
    [Description("動作/全域設定/踩點式自動存檔(需設定讀檔後主角的起點)")]
    public class CollideToSaveGameAction : GameAction
    {
        [InputField("位置", true)] public Vector3 position;

        [InputField("角度", true)] public float eular;
        
        [JsonIgnore] private GameObject gameObject;

        public override bool GetValue()
        {
            // The if relies on the returned object's bool conversion, so a failed open skips the
            // save.
            var hint = Game.UI.Open<UINotice>();
            if (hint)
            {
                // 自動存檔
                Game.AutoSave(SaveType.Auto, false, true);
            }
            return base.GetValue();
        }
    }

    /// <summary>
    /// Only marks a save as pending in PlayData. This node returns true directly instead of calling
    /// base.GetValue().
    /// </summary>
    [Description("動作/全域設定/回到遊戲狀態後自動存檔")]
    public class SaveGameAfterOtherStateAction : GameAction
    {
        public override bool GetValue()
        {
            Game.PlayData.IsPendingSaveGame = true;
            return true;
        }
    }
    
    /// <summary>
    /// Writes the stuck-escape flag to the blackboard.
    /// </summary>
    [Description("動作/全域設定/設定卡點脫逃")]
    public class LockStuckEscapeAction : GameAction
    {
        [InputField("啟用 (打勾才會顯示)", false)]
        public bool enable = true;
        
        public override bool GetValue()
        {
            var flagKey = GameConfig.EscapeFlag;
            // The mapping is inverted: enable true stores 0, and false stores 1.
            var flag = enable ? 0 : 1;
            Game.Blackboard.SetEntry(flagKey, flag);
            return base.GetValue();
        }
    }

    /// <summary>
    /// Re-evaluates achievement start conditions. For each achievement that starts, it unlocks its
    /// blocked flags and announces it.
    /// </summary>
    [Description("動作/全域設定/重新整理成就開始條件")]
    public class StartAchievementAction : GameAction
    {
        public override bool GetValue()
        {
            // Only achievements that have a StartCondition take part. With none, the node returns
            // false.
            var startList = Game.Data.Get<AchievementItem>().Values
                .Where(ach => ach.StartCondition != null).ToList();
            if (startList == null || startList.Count <= 0)
            {
                return false;
            }

            var disabledDict = Game.PlayData.DisabledAchievementFlags;
            foreach (var achievement in startList)
            {
                // An achievement whose start condition is currently false is left untouched.
                if (!achievement.StartCondition.GetValue<bool>())
                {
                    continue;
                }

                // For each flag the achievement counts, a DisabledAchievementFlags entry listing
                // this achievement is removed whole. Example: F → [A1, A2] run for A1 deletes key
                // F, so A2 is no longer listed under F either.
                foreach (var flag in achievement.Condition.Keys)
                {
                    if (disabledDict.ContainsKey(flag) &&
                        disabledDict[flag].Exists(id => id.Equals(achievement.Id)))
                    {
                        Game.PlayData.DisabledAchievementFlags.Remove(flag);
                        Logger.Log("成功解除被鎖定計數的旗標" + flag);
                    }
                }
                
                // The start hint is sent for each achievement whose condition holds, on every run,
                // whether or not a flag was removed.
                Game.Event.Send(new HintEventArgs
                {
                    Type = HintType.AchievementStart,
                    StringName = achievement.Name,
                });
            }
            
            return base.GetValue();
        }
    }
    
    #region 攝影機
    
    /// <summary>
    /// Points the camera at the player or at an NPC's object by adding a CameraLookAt component.
    /// </summary>
    [Description("動作/攝影機/鎖定NPC")]
    public class CameraLook : GameAction
    {
        [InputField("NPCID")] public string npcId;

        public override bool GetValue()
        {
            GameObject target = null;
            // npcId must be non-null. It is compared with the player tag ignoring case.
            if (npcId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                target = Game.PlayerFSM.Player;
            }
            else
            {
                Entity entity = GetEntity(npcId);
                target = entity?.GetBaseComponent<ObjectComponent>()?.Object;
            }
            if (target != null)
            {
                // AddComponent runs on every call, so repeated runs leave several CameraLookAt
                // components, and ReturnCamera removes one per run.
                Game.CameraController.gameObject.AddComponent<CameraLookAt>().target = target;
            }
            else
            {
                Logger.LogError("找不到要鎖定的目標");
            }
            return base.GetValue();
        }
    }
    
    /// <summary>
    /// Removes the first CameraLookAt found on the camera, or logs if there is none.
    /// </summary>
    [Description("動作/攝影機/解除鎖定NPC")]
    public class ReturnCamera : GameAction
    {
        public override bool GetValue()
        {
            CameraLookAt lookAt = Game.CameraController.gameObject.GetComponent<CameraLookAt>();
            if (lookAt != null)
            {
                lookAt.DestroyThisComponent();
            }
            else
            {
                Logger.LogError("攝影機沒有鎖定任何目標");
            }
            return base.GetValue();
        }
    }
    #endregion

    #region 特殊事件
    /// <summary>
    /// Loads a battle configuration, hands it to the Battle state, and switches the main FSM into
    /// battle.
    /// </summary>
    [Description("動作/特殊事件/進入戰鬥")]
    public class BattleAction : GameAction
    {
        [InputField("戰鬥編號")] public string battleConfigId;
        /// <summary>
        /// Runtime-only. Both are set by code, and config is cached after the first load, so later
        /// runs reuse the same object.
        /// </summary>
        [JsonIgnore] public bool isAmbush;
        [JsonIgnore] public BattleConfig config;

        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            
            OnBattle();
            return base.GetValue();
        }

        private void OnBattle()
        {
            Logger.Log("進入戰鬥 " + battleConfigId + " !!");
            if (!battleConfigId.IsNullOrEmpty())
            {
                // The battle id fills the path format. config is loaded only if no earlier run or
                // caller has already set it.
                var path = string.Format(GameConfig.BattleConfigPathFormat, battleConfigId);
                if (config == null)
                {
                    config = Game.Resource.LoadJsonObject<BattleConfig>(path, new BattleConfigSerializerSettings());
                }
                // If the Battle state component is missing or loading failed, nothing is assigned,
                // but the event below is still sent.
                var battle = Game.FSM.GetComponent<Fenratro.FSM.Main.Battle>();
                if (battle && config != null)
                {
                    config.IsAmbush = isAmbush;
                    config.Id = battleConfigId;
                    battle.Config = config;
                }
            }
            // Sent even when battleConfigId is empty, in which case the Battle state keeps
            // whatever Config it had.
            Game.FSM.SendEvent("BATTLE");

        }
        
        public override string ToString()
        {
            return "進入戰鬥 " + battleConfigId + " !!";
        }
    }
    /// <summary>
    /// Picks one eligible rumour by weight and plays its dialogue through the chosen speaker.
    /// </summary>
    [Description("動作/特殊事件/傳聞事件")]
    public class RumorAction : GameAction
    {
        [InputField("NpcId (不填表示Player)", false)]
        public string entityId;
        [InputField("群組編號 (複選請用,隔開)", false)]
        public string GroupId;
        
        public override bool GetValue()
        {
            var list = new List<RumorItem>();

            // 1st stage, collect candidates
            foreach (var rumor in Game.Data.Get<RumorItem>())
            {
                var rumorItem = rumor.Value;
                // Candidates must match a requested group, must not be a one-shot rumour already
                // used, and must have a condition that is null or true.
                if (this.IsInGroup(rumor.Value.GroupId) == false)
                    continue;

                if (rumorItem.IsRepeating == false && Game.PlayData.RumorDontRepearing.Contains(rumorItem.Id))
                    continue;

                // 這段傳聞是不是可以執行了？
                if (rumorItem.Condition != null && rumorItem.Condition.GetValue<bool>() == false)
                    continue;

                list.Add(rumor.Value);
            }

            // No candidates returns false without touching PlayData.
            if (list.Count == 0)
            {
                // 沒符合的傳聞事件
                return false;
            }
            
            // 2nd stage, compute player的對話
            
            Entity npc = null;
            string entityName = string.Empty;

            // The speaker name is "0" for the player, the NPC's Npc.Id when it has an
            // NpcObjectComponent, and "99" otherwise, including when the entity is not found.
            if (entityId.IsNullOrEmpty() || entityId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                npc = Game.EntityManager.GetPlayerEntity();
                entityName = "0";
            }
            else
            {
                npc = Game.EntityManager.GetEntity(entityId);
                var npcBehavior = npc?.GetComponent<Fenratro.Features.NpcObjectComponent>();
                if (npcBehavior != null)
                {
                    // A null Npc leaves entityName null, and that null is then written into the
                    // TalkIDs.
                    entityName = npcBehavior.Npc?.Id;
                }
                else
                {
                    entityName = "99";
                }
            }
            
            // 3rd stage, get the talk item
            var item = this.GetRandomItemByWeight(list);

            // add to eidted list
            if (item.IsRepeating == false)
            {
                // One-shot rumours are recorded here, so the first filter skips them on later
                // runs.
                Game.PlayData.RumorDontRepearing.Add(item.Id);
            }
            
            // 讀取對話
            var talk = item.TalkItem.Copy();
            string dummyName = "Rumor";
                
            // TalkIDs on the object returned by Copy that are blank or equal "Rumor"
            // (case-insensitive) are replaced by the speaker name. All other ids are kept.
            foreach (var t in talk.GetAllTalkItem())
            {
                if (t.TalkID.IsNullOrEmpty())
                {
                    t.TalkID = entityName;
                }
                else if (t.TalkID.Equals(dummyName, StringComparison.OrdinalIgnoreCase))
                {
                    t.TalkID = entityName;
                }
            }

            Game.Event.Send(new TalkEventArgs()
            {
                TalkItem = talk,
                TargetEntity = npc,
                FaceTo = false
            }, true);
            return base.GetValue();
        }

        /// <summary>
        /// An empty GroupId accepts every rumour. Otherwise any listed id must exactly match one of
        /// the item's groups; for example, "A,B" matches an item in ["B"].
        /// </summary>
        private bool IsInGroup(List<string> itemGroup)
        {
            if (GroupId.IsNullOrEmpty())
            {
                return true;
            }

            string[] splitGroupId = this.GroupId?.Split(',');
            var isInGroup = false;
            foreach (var group in splitGroupId)
            {
                if (itemGroup.Exists(ID => ID == group))
                {
                    isInGroup = true;
                    break;
                }
            }

            return isInGroup;
        }
        
        /// <summary>
        /// With two or more candidates, each item is added Weight times and one entry is drawn.
        /// Weights 3 and 1 give four entries, a 3/4 chance for the first. Items with weight 0 or
        /// less are then never drawn. A single candidate is returned regardless of its weight.
        /// </summary>
        private RumorItem GetRandomItemByWeight(List<RumorItem> list)
        {
            RumorItem item = null;
            if (list.Count == 1)
            {
                item = list[0];
            }
            else
            {
                var items = new List<RumorItem>();
                foreach (var otherItem in list)
                {
                    var weight = otherItem.Weight;
                    for (; weight > 0; weight--)
                    {
                        items.Add(otherItem);
                    }
                }

                item = items.Random();
            }

            return item;
        }
    }
    
    /// <summary>
    /// Stores the ending id on the Ending state when that state exists, then sends GAMEOVER in
    /// either case.
    /// </summary>
    [Description("動作/特殊事件/進入結局")]
    public class GameEndingAction : GameAction
    {
        [InputField("結局編號")] public string endingId;

        public override bool GetValue()
        {
            var ending = Game.FSM.GetComponent<Fenratro.FSM.Main.Ending>();
            if (ending)
            {
                ending.endingId = endingId;
            }
            Game.FSM.SendEvent(Fenratro.FSM.Main.MainStateMachine.GAMEOVER);
            return base.GetValue();
        }
    }

    #endregion

    #region NPC 修改資料
    /// <summary>
    /// Base for nodes that edit an NPC's default data. GetItem returns null when either the entity
    /// or its NpcObjectComponent is missing.
    /// </summary>
    public abstract class SetNpcDefaultAction : GameAction
    {
        [InputField("NPCID")] public string npcId;

        protected NpcObjectComponent GetItem()
        {
            return GetEntity(npcId)?.GetComponent<NpcObjectComponent>();
        }
    }

    /// <summary>
    /// Changes a numeric property on a character, or on a battle unit if no character is found, by
    /// turning each method into a delta.
    /// </summary>
    [Description("動作/回饋/NPC/設定 NPC 數值")]
    public class SetNpcPropertyAction : GameAction
    {
        [InputField("NPC ID", false)]
        public string npcId = string.Empty;
        [InputField("數值", false)]
        public CharacterProperty prop;
        [InputField("值", false)]
        public int value;
        [InputField("修改方式\n(Add = 加, Sub = 減, Assign = 指定, Clear = 清為 0)", false)]
        public SetFlagAction.Method method;

        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            
            // A character in the graph takes priority over the one found through npcId.
            ICharacter target = Graph?.GetVariable<ICharacter>();
            if (target == null)
            {
                target = GetEntity(npcId)?.GetComponent<CharacterData>()?.Character;
            }

            ICharacter c = target;
            
            // Each method produces a delta. Example: Assign with value 5 and a base of 8 gives -3,
            // so 8 + -3 = 5. Clear on a base of 8 gives -8.
            int newValue = value;
            if (c != null)
            {
                switch (method)
                {
                    case SetFlagAction.Method.Add:
                        newValue = value;
                        break;

                    case SetFlagAction.Method.Sub:
                        newValue = -value;
                        break;

                    case SetFlagAction.Method.Assign:
                        newValue = value - c.Data[prop].Base;
                        break;

                    case SetFlagAction.Method.Clear:
                        newValue = -c.Data[prop].Base;
                        break;
                }

                c.AddProperty(prop, newValue, false);
            }
            else
            {
                // Without a character, the battle unit from the graph is used. With neither, the
                // node returns false.
                Fenratro.Battle.BattleUnit unit = Graph?.GetVariable<Fenratro.Battle.BattleUnit>();
                if (unit == null)
                {
                    return false;
                }
                
                // The character property is mapped to its battle counterpart, and the same delta
                // rules apply against the unit's current value.
                BattleProperty battleProp = prop.ToBattleProperty();
                switch (method)
                {
                    case SetFlagAction.Method.Add:
                        newValue = value;
                        break;

                    case SetFlagAction.Method.Sub:
                        newValue = -value;
                        break;

                    case SetFlagAction.Method.Assign:
                        newValue = value - unit[battleProp];
                        break;

                    case SetFlagAction.Method.Clear:
                        newValue = -unit[battleProp];
                        break;
                }

                // The delta is applied through the indexer, so Assign ends at value and Clear ends
                // at 0.
                unit[battleProp] += newValue;
                
                // The change is printed only when both a BattleController and a source item are in
                // the graph. The printed amount is the delta, not the new value.
                BattleController controller = Graph?.GetVariable<BattleController>();
                NormalInventoryItem source = Graph?.GetVariable<NormalInventoryItem>();
                if (controller != null && source != null)
                {
                    controller.PrintProp(unit, source.Name, battleProp, newValue);
                }
            }

            return base.GetValue();
        }
    }
    
    /// <summary>
    /// Adds items to or removes items from an NPC's inventory.
    /// </summary>
    [Description("動作/回饋/NPC/增加或移除NPC物品")]
    public class NPCInventoryAction : InventoryAction
    {
        [InputField("NPC ID", true)]
        public string npcId;
        
        public override bool GetValue()
        {
            Character npc = GetCharacter(npcId);
            if (npc == null)
            {
                return false;
            }
            
            // Runs when either an item id or a prepared itemEx exists. itemEx is built from
            // inventoryId only once and kept, so a later change to inventoryId has no effect.
            if (!inventoryId.IsNullOrEmpty() || itemEx != null)
            {
                if (itemEx == null)
                {
                    itemEx = new InventoryEx()
                    {
                        ItemId = inventoryId
                    };
                }
                this.DoAction(npc.Inventory);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only Add and Sub change the inventory. Any other state does nothing, yet GetValue still
        /// returns true.
        /// </summary>
        private void DoAction(Inventory inv)
        {
            switch (state)
            {
                case SetFlagAction.Method.Add:
                    inv.Add(itemEx, count);
                    break;

                case SetFlagAction.Method.Sub:
                    inv.Remove(itemEx, count);
                    break;
            }
        }
        
        public override string ToString()
        {
            return state + " 物品編號 " + (inventoryId ?? "NULL") + " " + count + " 個";
        }
    }
    /// <summary>
    /// Hides an NPC for a number of hours by setting a time flag on the blackboard.
    /// </summary>
    [Description("動作/回饋/NPC/NPC幾天內不會出現")]
    public class NPCTimeAction : GameAction
    {
        [InputField("NPCID")]
        public string npcId;
        [InputField("時間(小時)")]
        public int hours;

        public override bool GetValue()
        {
            var ID = npcId;
            // With no npcId, the NPC is taken from the graph's Entity. If hours is 0, a value is
            // drawn from the NPC's reset range and written back to hours, so later runs reuse it.
            if (ID.IsNullOrEmpty())
            {
                var comp = Graph?.GetVariable<Entity>()?.GetComponent<NpcObjectComponent>();
                if (comp != null && comp.Npc != null)
                {
                    var data = comp.Npc.CharacterItem;
                    if (data != null && hours == 0)
                    {
                        hours = UnityEngine.Random.Range(data.ResetRange.Item1, data.ResetRange.Item2);
                    }
                    ID = comp.Npc.Id;
                }
            }

            // Delegates to SetTimeBlackboardAction under the flag name ID + "Time"; for example,
            // "npc01" becomes "npc01Time".
            return new SetTimeBlackboardAction()
            {
                flagName = ID + "Time", hours = hours
            }.GetValue();
        }
        public override string ToString()
        {
            return "npc " + (npcId ?? "Null") + hours + "  時消失";
        }
    }

    /// <summary>
    /// Queues a behaviour recheck for each listed NPC at a future hour of the day.
    /// </summary>
    [Description("動作/回饋/NPC/NPC幾小時後整理作息")]
    public class WaitForBehaviorResetAction : GameAction
    {
        [InputField("NPC ID")]
        public string npcId;
        [InputField("幾小時後(1~23)")]
        public int waitHour;

        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;

            // npcId must be non-null. It is split on commas with no trimming.
            var npcIdArray = npcId.Split(',');
            foreach (var id in npcIdArray)
            {
                // The first missing id or invalid hour stops the loop. Ids already queued before
                // it stay queued.
                if (GetEntity(id) == null)
                {
                    Logger.LogError("找不到ID = " + id + "的Entitry");
                    return base.GetValue();
                }

                if (waitHour <= 0 || waitHour >= 24)
                {
                    Logger.LogError("幾小時後請填1~23之間的整數數字");
                    return base.GetValue();
                }

                // The target hour wraps past midnight. Example: current hour 22 with waitHour 5
                // gives (22 + 5) % 24 = 3.
                var currentTime =  (Game.Time.CurrentTime.Hour + waitHour) % 24;
                Game.PlayData.WaitForBehaviorCheckList.Add(id, currentTime);
            }

            return base.GetValue();
        }
    }
    
    /// <summary>
    /// Sets an NPC's talk id and the matching NpcTalkItem together. A missing NPC is ignored
    /// silently.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 對話 ID")]
    public class SetNpcTalkIdAction : SetNpcDefaultAction
    {
        [InputField("對話 ID", false)]
        public string talkId;
        
        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            NpcObjectComponent item = GetItem();
            if (item != null)
            {
                item.Npc.TalkID = talkId;
                item.Npc.TalkItem = Game.Data.Get<NpcTalkItem>(talkId);
            }

            return base.GetValue();
        }
        
        public override string ToString()
        {
            return "設定 NPC 對話 ID 為 " + (talkId ?? "NULL");
        }
    }
    /// <summary>
    /// Only the stored default schedule id changes. Nothing here applies the new schedule
    /// immediately.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/更改 NPC 預設排程")]
    public class SetNpcScheduleAction : SetNpcDefaultAction
    {
        [InputField("排成編號 ID", false)]
        public string behaviourId;
        
        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;

            NpcObjectComponent item = GetItem();
            if (item != null)
            {
                item.Npc.DefScheduleId = behaviourId;
            }
            
            return base.GetValue();
        }
        
        public override string ToString()
        {
            return "設定 NPC 預設排成 為 " + (behaviourId ?? "NULL");
        }
    }
    
    /// <summary>
    /// Changes an NPC's appearance data and, when the NPC has a live object, its worn look.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 外觀")]
    public class SetNpcAppearanceAction : SetNpcDefaultAction
    {
        [InputField("外觀編號", false)]
        public string appearanceId;

        /// <summary>
        /// Runtime caches. Once filled, later runs reuse them even if npcId or appearanceId change.
        /// </summary>
        [JsonIgnore] public AppearanceItem item;
        [JsonIgnore] public NpcObjectComponent comp;
        
        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;
            
            if (comp == null)
            {
                comp = GetItem();
            }
            if (comp != null)
            {
                if (item == null)
                {
                    item = Game.Data.Get<AppearanceItem>(appearanceId);
                }

                // An unknown appearance id logs and returns false before any data is changed.
                if (item == null)
                {
                    Logger.LogError(comp.Npc.Id + " 換外觀錯誤  : 找不到ID = " + appearanceId + " 的外觀");
                    return false;
                }

                comp.Npc.AppearanceId = item.Id;
                comp.Npc.Appearance = item;
                // The Npc data is updated even without a live object. The visual change needs both
                // an object and an AvatarComponent.
                if (comp.Object != null)
                {
                    var avatar = comp.Owner.GetComponent<Fenratro.Features.Wearing.AvatarComponent>();
                    if (avatar != null)
                    {
                        avatar.ChangeFashion(item, () => { });
                    }
                    else
                    {
                        Logger.LogError(comp.Npc.Id + " 換外觀錯誤  : " + appearanceId + " 因為他沒avatar");
                    }
                }
            }

            return base.GetValue();
        }
        
        public override string ToString()
        {
            return "設定 NPC 外觀編號 為 " + (appearanceId ?? "NULL");
        }
    }
    
    /// <summary>
    /// Loads an animation clip by name and makes it the NPC's idle animation.
    /// </summary>
    [Description("動作/回饋/NPC預設資料/設定 NPC 預設動畫")]
    public class SetNpcDefaultAnimationAction : SetNpcDefaultAction
    {
        [InputField("動畫名稱", false)]
        public string clipName;

        [JsonIgnore] public AnimationClip clip;

        public override bool GetValue()
        {
            if (Application.isPlaying == false) return false;

            var entity = GetEntity(npcId);
            if (entity != null)
            {
                var npc = entity.GetComponent<NpcObjectComponent>();
                var animation = entity.GetComponent<NpcAnimationComponent>();
                
                if (clip == null)
                {
                    // The path is NpcAnimationPath followed by clipName and ".anim"; for example,
                    // "Sit" becomes NpcAnimationPath + "Sit.anim". The loaded clip is cached for
                    // later runs.
                    string path = GameConfig.NpcAnimationPath + clipName + ".anim";
                    clip = Game.Resource.Load<AnimationClip>(path);
                }

                if (clip)
                {
                    // The entity must carry both NpcObjectComponent and NpcAnimationComponent,
                    // since neither is null-checked here.
                    if (npc.Object != null)
                    {
                        var avatar = entity.GetComponent<Fenratro.Features.Wearing.AvatarComponent>();
                        if (avatar != null)
                        {
                            avatar.ResetEyelids();
                        }
                        
                        // The clip replaces the Idle state's animation, and the Animator is then
                        // rebound. The eyelids are reset before the override.
                        animation.OverrideAnimaiton(
                            (NpcAnimationComponent.State.Idle.ToString(), clip)
                        );
                        animation.Animator.Rebind();
                    }

                    // The default name is stored whenever the clip loads, so it is kept even when
                    // no live object exists yet.
                    npc.Npc.DefaultAnimation = clipName;
                }
            }

            return base.GetValue();
        }
        
        public override string ToString()
        {
            return "設定 NPC 動畫 為 " + (clipName ?? "NULL");
        }
    }

    #endregion
}
