/*
 * Builds battle participants from entity data and spawns battle-unit entities for them. The config
 * overload of GenerateBattleCreateInfo is a lazy iterator that yields in three passes: player-side
 * units, taken from a custom list or the current teammates, then nearby characters when the config
 * asks for them, then extra units listed in the config. Each item comes from the per-entity
 * overload, which reads character, position, appearance and voice data. A nearby entity matched to
 * a player unit is removed from the nearby map, so the auto-join pass never yields it a second
 * time. CreateBattleEntity then turns one info into a BATTLEUNIT entity and dresses it through its
 * AvatarComponent.
 */
using Artemis;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Utility;
using MoreLinq;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// 戰鬥腳色實體產生
    /// </summary>
    public class BattleFactory : IBattleFactory
    {
        /// <summary>
        /// Collaborators injected by the constructor: data supplies appearance and voice items,
        /// entityManager resolves ids to entities, teammate answers party membership, and gameData
        /// supplies area friendliness.
        /// </summary>
        private IDataProvider data;
        private IEntityManager entityManager;
        private ITeammate teammate;
        private IResourceProvider resource;
        private GameData gameData;

        private AnimatorOverrideController animatorController;

        public BattleFactory(
            IDataProvider data, IEntityManager entityManager, ITeammate teammate,
            IResourceProvider resource, GameData gameData)
        {
            this.data = data;
            this.entityManager = entityManager;
            this.teammate = teammate;
            this.resource = resource;
            this.gameData = gameData;

            animatorController = resource.Load<AnimatorOverrideController>(GameConfig.BattleAnimatorPath);
        }

        /// <summary>
        /// Nothing runs until the result is enumerated. A unit whose info cannot be built is logged
        /// and skipped, so one bad unit does not end the sequence.
        /// </summary>
        public IEnumerable<BattleCreateInfo> GenerateBattleCreateInfo(BattleConfig config, IEnumerable<CullingComponent> culling)
        {
            List<BattleUnitInfo> createUnitInfo = null;
            // Kept index-aligned with createUnitInfo. It holds character Ids, which key the nearby
            // map, while createUnitInfo holds entity ids.
            List<string> npcIdList = new List<string>();
            if (config.PlayerUnitSettingType == PlayerUnitSettingType.Custom)
            {
                // Custom mode uses the config's list object directly and resolves each entry's
                // character Id from its entity.
                createUnitInfo = config.PlayerUnitSetting;
                for (int i = 0; i < createUnitInfo.Count; i++)
                {
                    // The player tag is stored unchanged, so the player matches a nearby entry
                    // only if its CharacterData Id equals the tag.
                    if (createUnitInfo[i].NpcId == GameConfig.PlayerTag)
                    {
                        npcIdList.Add(GameConfig.PlayerTag);
                        continue;
                    }

                    CharacterData character = entityManager.GetEntity(createUnitInfo[i].NpcId).GetComponent<CharacterData>();
                    if (character == null)
                    {
                        Logger.LogError($"{createUnitInfo[i].NpcId} 身上找不到 CharacterData");
                        // The raw id is still added so that index i keeps pointing at the same
                        // unit in both lists.
                        npcIdList.Add(createUnitInfo[i].NpcId);
                        continue;
                    }

                    npcIdList.Add(character.Id);
                }
            }
            else
            {
                createUnitInfo = new List<BattleUnitInfo>();
                foreach (var id in teammate.GetAllEntityId())
                {
                    createUnitInfo.Add(new BattleUnitInfo()
                    {
                        NpcId = id,
                        UnitParty = Party.Player
                    });
                    Logger.Log($"隊友 {id} 參戰 !!");
                }
                // Pairing by index assumes GetAllEntityId and GetAllData return the teammates in
                // the same count and order.
                foreach (var item in teammate.GetAllData<CharacterData>())
                {
                    npcIdList.Add(item.Id);
                }

                if (config.PlayerUnitSettingType == PlayerUnitSettingType.Teammate &&
                    config.PlayerUnitSetting != null)
                {
                    for (int i = 0; i < createUnitInfo.Count; i++)
                    {
                        // Only positions are borrowed, by index. With 4 teammates and 2 settings,
                        // the first two get custom positions and the other two fall back to the
                        // layout grid.
                        if (i >= config.PlayerUnitSetting.Count) { break; }

                        createUnitInfo[i].Position = config.PlayerUnitSetting[i].Position;
                        createUnitInfo[i].UseCustomPosition = true;
                    }
                }
            }

            //準備替腳色排開的 Offset
            Vector3[] offset = new Vector3[]
            {
                Vector3.zero, Vector3.right, Vector3.back,
                Vector3.right + Vector3.back, Vector3.left, Vector3.left + Vector3.back,
            };

            // Keyed by character Id. Entries left after the player pass are the candidates for
            // auto-joining.
            Dictionary<string, Entity> aroundEntity = GetAroundEntityWithCharData(config.Position, config.Radius, culling);

            // 如果戰門單位預設為面向我方
            Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, config.Forward);

            // The rotation built above maps world forward onto config.Forward, so the layout grid
            // turns with the battle's facing.
            for (int i = 0; i < createUnitInfo.Count; i++)
            {
                BattleUnitInfo unitInfo = createUnitInfo[i];
                string npcId = npcIdList[i];

                // A skipped entry still uses up its index, so its layout slot stays empty.
                if (!teammate.Contains(unitInfo.NpcId))
                {
                    Logger.LogError($"{unitInfo.NpcId} 此腳色不再隊伍中 !!");
                    continue;
                }

                BattleCreateInfo info;
                try
                {
                    // A unit already standing nearby keeps its current position.
                    if (aroundEntity.ContainsKey(npcId))
                    {
                        Entity entity = aroundEntity[npcId];
                        aroundEntity.Remove(npcId);
                        info = GenerateBattleCreateInfo(entity);
                    }
                    else
                    {
                        Entity entity = entityManager.GetEntity(unitInfo.NpcId);
                        info = GenerateBattleCreateInfo(entity);
                        //如果不是之前就在附近的則位置為排開位置
                        info.Position = config.Position + rotation * offset[i] * GameConfig.ZoneOfControlRadius * 2f;

                        // Every laid-out unit except the player plays an appear animation.
                        if (unitInfo.NpcId != GameConfig.PlayerTag)
                        {
                            info.AppearAnimation = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError(unitInfo.NpcId, "GenerateBattleCreateInfo");
                    Logger.LogError(ex, "GenerateBattleCreateInfo");
                    continue;
                }

                //控制者都是玩家
                info.SetId(unitInfo.NpcId);
                info.UnitParty = Party.Player;
                // A custom position overrides both the nearby position and the layout position.
                if (unitInfo.UseCustomPosition)
                {
                    Logger.Log($"{info.NpcId} 使用自訂位置 {unitInfo.Position}");
                    info.Position = unitInfo.Position;
                }

                yield return info;
            }

            //自動加入附近的腳色
            if (config.IncludeAroundUnit)
            {
                // Only nearby characters that were not matched as player units remain at this
                // point.
                foreach (var entity in aroundEntity)
                {
                    BattleCreateInfo info;
                    try
                    {
                        info = GenerateBattleCreateInfo(entity.Value);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(entity.Key, "GenerateBattleCreateInfo");
                        Logger.LogError(ex, "GenerateBattleCreateInfo");
                        continue;
                    }

                    //太遠階加入的NPC不會在戰場
                    if (info.Position.HorizontalDistance(config.Position) > config.Radius)
                    {
                        // This re-checks distance using the position read by the per-entity
                        // overload.
                        continue;
                    }

                    //陣營判斷
                    Party party = Party.Enemy;

                    //1. 預設阵营
                    if (config.AreaAssistance.HasData())
                    {
                        var area = entity.Value.GetComponent<NpcObjectComponent>().Npc.Area;
                        if (area.HasData())
                        {
                            // Takes the highest friendliness among the config's assisting areas
                            // that the NPC belongs to. If areas A and B match with values 40 and
                            // 70, the maximum is 70, which gives Companion; if only A matches, 40
                            // gives Enemy.
                            int maxFriendly = int.MinValue;

                            foreach (var item in config.AreaAssistance)
                            {
                                if (area.FindIndex(x => x.Equals(item)) > -1)
                                {
                                    var friendable = gameData.AreaFriendly[item];
                                    if (friendable > maxFriendly)
                                    {
                                        maxFriendly = friendable;
                                    }
                                }
                            }              

                            // If no assisting area matched, the party stays Enemy.
                            if (maxFriendly != int.MinValue)
                            {

                                if (maxFriendly <= 50)
                                    party = Party.Enemy;
                                else
                                    party = Party.Companion;
                            }
                        }
                    }

                    //2. 被限制在特定場域，陣營就不一定是敵人
                    if (config.AreaLimitation.HasData() && party == Party.Enemy)
                    {
                        // An Enemy NPC with no area, or outside every limited area, is dropped
                        // entirely; Companions bypass this check.
                        var npcObjComp = entity.Value.GetComponent<NpcObjectComponent>();
                        if (!npcObjComp.Npc.Area.HasData() ||
                            !config.AreaLimitation.Any(npcObjComp.Npc.Area.Contains))
                        {
                            continue;
                        };
                    }

                    // The id set here is the character Id key, unlike the player pass, which uses
                    // the entity id.
                    info.SetId(entity.Key);
                    info.UnitParty = party;
                    yield return info;
                }
            }

            ////建立額外戰鬥單位
            foreach (var unitInfo in config.CreateUnitInfo)
            {
                // Extra units are resolved by entity id with no teammate or distance check. Their
                // party and optional position come from the config entry.
                Entity entity = entityManager.GetEntity(unitInfo.NpcId);

                BattleCreateInfo info;
                try
                {
                    info = GenerateBattleCreateInfo(entity);
                }
                catch (Exception ex)
                {
                    Logger.LogError(unitInfo.NpcId, "GenerateBattleCreateInfo");
                    Logger.LogError(ex, "GenerateBattleCreateInfo");
                    continue;
                }

                info.SetId(unitInfo.NpcId);
                info.UnitParty = unitInfo.UnitParty;
                if (unitInfo.UseCustomPosition)
                {
                    info.Position = unitInfo.Position;
                }
                yield return info;
            }
        }

        /// <summary>
        /// Collects characters from the culling set whose GameObject is active. Each must have a
        /// non-zero position, lie within the given horizontal distance, and sit at most 10 units
        /// away vertically.
        /// </summary>
        private Dictionary<string, Entity> GetAroundEntityWithCharData(Vector3 center, float distance, IEnumerable<CullingComponent> culling)
        {
            var result = new Dictionary<string, Entity>();
            //取得物件範圍內腳色
            foreach (var item in culling)
            {
                var obj = item.Owner?.GetBaseComponent<ObjectComponent>();
                if (obj == null || obj.Object == null || !obj.Object.activeSelf)
                {
                    continue;
                }

                var character = item.Owner?.GetComponent<CharacterData>();
                if (character == null)
                {
                    continue;
                }

                var position = item.Owner.GetComponent<PositionComponent>();
                // A zero position is treated as having no placement and is excluded.
                if (position.Position == Vector3.zero ||
                    center.HorizontalDistance(position.Position) > distance ||
                    center.VerticalDistance(position.Position) > 10f)
                {
                    continue;
                }

                // The first entity in culling order wins for each character Id; later ones are
                // only logged.
                if (result.ContainsKey(character.Id))
                {
                    Logger.Log(character.Id + " 重複了 !!");
                    continue;
                }

                result.Add(character.Id, item.Owner);
            }

            return result;
        }

        /// <summary>
        /// 藉由 entity 身上定義的資訊產生戰鬥實體所需要的資訊
        /// </summary>
        public BattleCreateInfo GenerateBattleCreateInfo(Entity entity)
        {
            // A missing entity, CharacterData or appearance throws. These are the exceptions the
            // config overload catches per unit.
            if (entity == null)
            {
                throw new Exception($"Entity is null !!");
            }

            CharacterData character = entity.GetComponent<CharacterData>();
            if (character == null)
            {
                throw new Exception($"{entity.Id} 身上找不到 CharacterData !!");
            }

            PositionComponent position = entity.GetComponent<PositionComponent>();
            if (position == null)
            {
                Logger.LogWarning($"{entity.Id} 身上找不到 PositionComponent !!");
            }

            AppearanceItem appearance = data.Get<AppearanceItem>(character.AppearanceID);
            if (appearance == null)
            {
                throw new Exception($"{entity.Id} 的 CharacterData 找不到外觀 {character.AppearanceID} !!");
            }

            BattleVoice voice = new BattleVoice();

            // The player always gets the fixed BattleEffectVoiceMale set. NPCs use their own voice
            // item, and empty entries are filled from a gender-keyed set; for example, a gender of
            // Female gives the key BattleEffectVoiceFemale.
            if (entity != entityManager.GetPlayerEntity())
            {
                NpcObjectComponent npcObjectComponent = entity.GetComponent<NpcObjectComponent>();
                if (npcObjectComponent != null)
                {
                    NpcVoiceItem fillVoice = data.Get<NpcVoiceItem>("BattleEffectVoice" + npcObjectComponent.Npc.Gender);
                    NpcVoiceItem voiceItem = npcObjectComponent.Npc.VoiceItem;
                    if (voiceItem != null)
                    {
                        voice.Portrait = voiceItem.Portrait;
                        voice.SkillLong = voiceItem.SkillLong;
                        voice.SkillShort = voiceItem.SkillShort;
                        voice.Dead = voiceItem.Dead;
                    }
                    // Only SkillLong, SkillShort and Dead are filled from the fallback; Portrait
                    // comes only from the NPC's own item.
                    if (fillVoice != null)
                    {
                        if (!voice.SkillLong.HasData())
                            voice.SkillLong = fillVoice.SkillLong;
                        if (!voice.SkillShort.HasData())
                            voice.SkillShort = fillVoice.SkillShort;
                        if (!voice.Dead.HasData())
                            voice.Dead = fillVoice.Dead;
                    }
                }
                else
                {
                    Logger.LogError($"{entity} 身上找不到 NpcObjectComponent !!");
                }
            }
            else
            {
                NpcVoiceItem voiceItem = data.Get<NpcVoiceItem>("BattleEffectVoiceMale");
                if (voiceItem != null)
                {
                    voice.Portrait = voiceItem.Portrait;
                    voice.SkillLong = voiceItem.SkillLong;
                    voice.SkillShort = voiceItem.SkillShort;
                    voice.Dead = voiceItem.Dead;
                }
            }

            // The id starts empty, and callers assign it through SetId.
            return new BattleCreateInfo(string.Empty, appearance, position.Position, character.Character, voice);
        }

        /// <summary>
        /// The event args are handed to the entity manager when the BATTLEUNIT entity is created.
        /// </summary>
        public Entity CreateBattleEntity(BattleCreateInfo info)
        {
            BattleUnitCreateEventArgs e = new BattleUnitCreateEventArgs();

            GameObject model = GetModel(info.Appearance.ModelName);

            ////產生 Entity
            Entity entity = entityManager.CreateEntity(
                EntityType.BATTLEUNIT,
                new object[] { e }
            );

            AvatarComponent avatar = entity.GetComponent<AvatarComponent>();
            if (avatar != null)
            {
                try
                {
                    // Models whose name starts with "at" (static models) get character data but no
                    // appearance. Errors here are only logged, so dynamic bones are still enabled
                    // and the entity is still returned.
                    if (!info.Appearance.ModelName.StartsWith("at"))
                    {
                        avatar.Apply(info.Appearance);
                    }
                    avatar.SetCharacterData(info.Character);
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }

                avatar.SetDynaminBone(true);
            }

            return entity;
        }

        /// <summary>
        /// Returns null when the asset fails to load; otherwise it returns an instance of the
        /// loaded asset.
        /// </summary>
        private GameObject GetModel(string modelName)
        {
            var modelPath = string.Format(GetModelPathFormat(modelName), modelName);
            var asset = resource.Load<GameObject>(modelPath);
            if (!asset)
            {
                return null;
            }

            return asset.Instantiate();
        }

        /// <summary>
        /// Chooses the path format by name prefix: "al" gives the animal format, "at" the static
        /// format, and any other name the human format. Each format must place the name at {0} for
        /// string.Format.
        /// </summary>
        private string GetModelPathFormat(string modelName)
        {
            if (modelName.StartsWith("al"))
            {
                return GameConfig.AnimalModelPathFormat;
            }

            if (modelName.StartsWith("at"))
            {
                return GameConfig.StaticModelPathFormat;
            }

            return GameConfig.HumanModelPathFormat;
        }
    }
}
