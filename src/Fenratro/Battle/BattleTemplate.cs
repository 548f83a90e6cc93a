/*
 * Builds a battle entity from three positional args: a BattleCreateInfo, a prefab GameObject and
 * the BattleStateMachine whose data, resource loader and play data supply every lookup. The
 * instantiated object gets a layer, tag, name, a kinematic capsule body and an entity bridge. A
 * BattleUnit is then filled with buffs from equipment, saved normal buffers, the current NeiGong
 * and learned skills. Animation setup, the skill list, shortcut slots and the counter-attack
 * choice follow in that order. For players without saved shortcuts, the generated layout is
 * written back into play data.
 */
using System.Collections.Generic;
using UnityEngine;
using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.FSM.Battle;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Animation;
using Fenratro.Utility;
using System.Linq;

namespace Fenratro.Battle
{
    //使用 Artemis ECS 架構 來建立 entity
    [ArtemisEntityTemplate("BattleTemplate")]
    public class BattleTemplate : IEntityTemplate
    {
        /// <summary>
        /// Fallback skills, added only when no learned skill node resolves. The same two instances
        /// go into the Skills list of every unit this template builds, so a change to one is seen
        /// by all of those units.
        /// </summary>
        private readonly SkillNodeItem defaultSkill = new SkillNodeItem()
        {
            Name = "預設",
            ActionPointCost = 2,
            Type = SkillNodeType.Active,
            Selector = new SegmentSelector()
            {
                MaxRadius = 2,
                Degree = 30,
            },
        };

        private readonly SkillNodeItem defaultSkill2 = new SkillNodeItem()
        {
            Name = "預設2",
            ActionPointCost = 3,
            Type = SkillNodeType.Active,
            Selector = new SegmentSelector()
            {
                MaxRadius = 4,
                Degree = 20,
            },
        };

        private const string NPC = "NPC";

        public Entity BuildEntity(Entity entity,
            EntityWorld entityWorld, params object[] args)
        {
            // The casts fix the argument order. A wrong type at index 0 throws here, while a wrong
            // type at index 1 or 2 yields null and fails at its first use below.
            var info = (BattleCreateInfo)args[0];
            var gameObject = args[1] as GameObject;
            gameObject = gameObject.Instantiate();
            var battleFsm = args[2] as BattleStateMachine;

            var animator = gameObject.GetComponent<Animator>();
            var ctrl = battleFsm.resource.Load<AnimatorOverrideController>(GameConfig.BattleAnimatorPath);

            //非骷髏 才會 初始化 AvatarComponent
            if (!info.Appearance.ModelName.StartsWith("al"))
            {
                var avatarComp = new AvatarComponent(gameObject);
                entity.AddComponent(avatarComp);
            }
            //attached to unity game object
            gameObject.AddComponent<EntityBridge>().Entity = entity;
            //copy layer to children game object
            gameObject.transform.Traversal(t => t.gameObject.layer = LayerMask.NameToLayer(NPC));

            //game object info
            gameObject.tag = "Battle";
            gameObject.name = $"{info.Id}({info.Name})";

            var capsule = gameObject.AddComponentIfNotExist<CapsuleCollider>();
            capsule.radius = GameConfig.NpcCapsuleRadius;
            capsule.height = GameConfig.NpcCapsuleHeight;
            // Centering at half the height puts the bottom of the capsule at the object's pivot: a
            // height of 2 gives a center of (0, 1, 0), spanning 0 to 2.
            capsule.center = Vector3.up * capsule.height * 0.5f;

            var rb = gameObject.AddComponentIfNotExist<Rigidbody>();
            // A kinematic body with every axis frozen is not moved by physics forces, so the
            // unit's position is only ever set directly.
            rb.constraints = RigidbodyConstraints.FreezeAll;
            rb.isKinematic = true;

            var battleUnit = new BattleUnit(info.Character, battleFsm.data)
            {
                Id = info.NpcId,
                Name = info.Name,
                CreatureType = info.Character.CreatureType,
                Object = gameObject,
                InitialPosition = info.Position,
                UnitParty = info.UnitParty,
                Portrait = info.Portrait,
                Inventory = info.UnitParty == Party.Player ? battleFsm.playData.PlayerInventory : info.Character.Inventory,
            };

            // Resolves each id in a list to a BufferItem and adds it to this unit's buffers. Null
            // or empty lists, empty ids, unknown ids and buffs without Lua code are skipped, and
            // there is no duplicate check here.
            void EquipAddListBuff(List<string> list)
            {
                if (!list.HasData())
                    return;

                foreach (string it in list)
                {
                    if (it.IsNullOrEmpty())
                        continue;

                    var equipBuff = battleFsm.data.Get<BufferItem>(it);
                    if (equipBuff != null)
                    {
                        if (!equipBuff.LuaCode.IsNullOrEmpty())
                        {
                            battleUnit.Buffer.Add(equipBuff);
                        }
                    }
                }
            }

            //BattleUnit 區域初始化
            var area = battleFsm.data.Get<NpcItem>(info.NpcId)?.Area;
            battleUnit.Area = area;

            battleUnit.Voices = info.Voice;
            entity.AddComponent(battleUnit);

            // Gathers every resolvable node clicked in every learned skill tree, in tree order and
            // then click order. That order becomes the Skills order and therefore the basis of the
            // shortcut indexes below; only Active nodes are kept later.
            var passiveSkillNodeList = new List<SkillNodeItem>();
            if (battleUnit.Character.SkillTree.LearnedSkill.Count > 0)
            {
                //Add Passive Skill
                var learnedSkillList = battleUnit.Character.SkillTree.LearnedSkill;

                foreach (var skillTree in learnedSkillList)
                {
                    foreach (var nodeId in skillTree.Value.ClickedNodes)
                    {
                        SkillNodeItem skillNodeItem =
                            battleFsm.data.Get<SkillNodeItem>(nodeId);

                        if (skillNodeItem != null)
                        {
                            passiveSkillNodeList.Add(skillNodeItem);
                        }
                    }
                }
            }


            foreach (KeyValuePair<EquipType, InventoryEx> it in battleUnit.Character.Equip)
            {
                // Only slots at or after MajorWeapon in EquipType order that have an item equipped
                // contribute their effect and quench buffs.
                if (it.Value != null && it.Key >= EquipType.MajorWeapon)
                {
                    EquipAddListBuff(it.Value.EffectId);
                    EquipAddListBuff(it.Value.QuenchEffect);
                }
            }

            var buffers = battleFsm.playData.NormalBuffers;

            if (buffers.HasData() && buffers.ContainsKey(battleUnit.Character.Id))
            {
                // The saved entry is keyed by character id, and its Item1 is the NormalBufferItem
                // id. The buff is added only when that item has Lua code.
                var normalBuffItem =
                    battleFsm.data.Get<NormalBufferItem>(buffers[battleUnit.Character.Id].Item1);

                if (normalBuffItem != null)
                {
                    if (!normalBuffItem.LuaCode.IsNullOrEmpty())
                        battleUnit.Buffer.Add(normalBuffItem);
                }
            }


            // Unity's bool conversion makes this false when the Animator is missing. In that case
            // no animation component is added, and the position and forward from info are not
            // applied to the object.
            if (animator)
            {
                animator.runtimeAnimatorController = ctrl;

                // A mapping registered under the model name takes priority over the character's
                // own mapping.
                var animMapping =
                    battleFsm.data.Get<AnimationMappingItem>(info.Appearance.ModelName);

                if (animMapping == null)
                {
                    animMapping = info.Character.AnimationMapping;
                }

                //Create Battle Animation Component
                var battleAnimCompoemnt = new BattleAnimationComponent(animator,
                info.Character, battleFsm.resource, animMapping);
                battleUnit.EquipChange += battleAnimCompoemnt.OnEquipChange;

                // 骷髏的 OnHurtMotion 與 OnCritHurtMotion 相反
                if (info.Appearance.ModelName.StartsWith("al"))
                {
                    // For models whose name starts with "al", the Hurt entry is copied into
                    // CritHurt and the Animator is rebound afterwards.
                    battleAnimCompoemnt[BattleAnimationComponent.State.CritHurt] =
                                battleAnimCompoemnt[BattleAnimationComponent.State.Hurt];

                    battleAnimCompoemnt.Animator.Rebind();
                }

                entity.AddComponent(battleAnimCompoemnt);

                gameObject.AddComponentIfNotExist<AnimatorEventPlayer>();

                gameObject.transform.position = info.Position;
                gameObject.transform.forward = info.Forward;
            }

            if (battleUnit.Character.CurrentNeiGong != null)
            {
                // The NeiGong's first skill is cloned and stored as CurrentNeiGong; it becomes a
                // buffer only when it has Lua code.
                var skill = battleUnit.Character.CurrentNeiGong.FirstSkill;

                if (skill != null)
                {
                    skill = skill.Clone() as SkillNodeItem;
                    battleUnit.CurrentNeiGong = skill;
                    if (!skill.LuaCode.IsNullOrEmpty())
                    {
                        BattleBuffer buffer = new BattleBuffer(skill);
                        battleUnit.Buffer.Add(buffer);
                    }
                }
            }

            var maxShortcutCount = GameConfig.MaxSkillShortcutCount;

            // Default skills are added only when no node resolved at all. If every resolved node
            // is non-Active, Skills stays empty and every shortcut slot becomes -1.
            if (passiveSkillNodeList.HasData())
            {
                var counterAttack = battleFsm.playData.SkillCounter;

                foreach (var node in passiveSkillNodeList)
                {
                    // Only Active nodes become usable skills. Each one gets its own clone, a
                    // buffer when it has Lua code, and a UnitSelector when it has no selector.
                    if (node.Type == SkillNodeType.Active)
                    {
                        var newItem = node.Clone() as SkillNodeItem;
                        if (!newItem.LuaCode.IsNullOrEmpty())
                        {
                            BattleBuffer buffer = new BattleBuffer(newItem);
                            Logger.Log(buffer.Id + " : " + buffer.LuaItem.Id);
                            battleUnit.Buffer.Add(buffer);
                        }

                        if (newItem.Selector == null)
                        {
                            Logger.Log($"技能 {node.Id}    {node.Name} 使用預設選擇範圍 !!");
                            newItem.Selector = new UnitSelector();
                        }

                        // SkillCounter maps a character id to the id of that character's chosen
                        // counter-attack skill. For non-player units, this choice can be replaced
                        // by the IsCounter pick further down.
                        if (counterAttack.ContainsKey(
                            battleUnit.Character.Id) && counterAttack[battleUnit.Character.Id].Equals(newItem.Id))
                        {
                            battleUnit.CounterAttackSkill = newItem;
                        }

                        battleUnit.Skills.Add(newItem);
                    }
                }

                if (battleUnit.UnitParty == Party.Player)
                {
                    var shortcutDic = battleFsm.playData.SkillShortcut;

                    if (shortcutDic.ContainsKey(battleUnit.Character.Id))
                    {
                        var itemAry = shortcutDic[battleUnit.Character.Id];
                        foreach (var skillId in itemAry)
                        {
                            // Saved ids become indexes into Skills, and FindIndex gives -1 for any
                            // id not found, including empty slots. For example, saved ids [a, "",
                            // c] with Skills [a, c] give a Shortcut of [0, -1, 1].
                            var index = battleUnit.Skills.FindIndex(skillitem => skillitem.Id.Equals(skillId));
                            battleUnit.Shortcut.Add(index);
                        }
                    }
                    else
                    {
                        //使用 Skills 填滿快捷鍵
                        string[] itemAry = new string[maxShortcutCount];
                        // Without a saved layout, the first skills fill the slots in order. With 4
                        // slots and 2 skills, the ids become [s0, s1, "", ""] and Shortcut becomes
                        // [0, 1, -1, -1]. Storing these ids sends later builds for this character
                        // down the saved branch.
                        for (int i = 0; i != maxShortcutCount; i++)
                        {
                            if (i < battleUnit.Skills.Count)
                            {
                                itemAry[i] = battleUnit.Skills[i].Id;
                                battleUnit.Shortcut.Add(i);
                            }
                            else
                            {
                                itemAry[i] = string.Empty;
                                battleUnit.Shortcut.Add(-1);
                            }
                        }
                        shortcutDic.Add(battleUnit.Character.Id, itemAry);
                    }
                }
                else
                {
                    //沒滿 進入 -1 的迴圈
                    for (int i = 0; i != maxShortcutCount; i++)
                    {
                        var value = i < battleUnit.Skills.Count ? i : -1;
                        battleUnit.Shortcut.Add(value);
                    }

                    // Non-player units take the IsCounter skill with the highest ActionPointCost.
                    // OrderByDescending is stable, so ties keep their Skills order; the query is
                    // evaluated again by each Count and First call.
                    var counters = from node in battleUnit.Skills
                                   where node.IsCounter
                                   orderby node.ActionPointCost descending
                                   select node;

                    if (counters.Count() > 0 && counters.First() != null)
                    {
                        battleUnit.CounterAttackSkill = counters.First();
                    }
                }
            }
            else
            {
                battleUnit.Skills.Add(defaultSkill);
                battleUnit.Skills.Add(defaultSkill2);
            }

            return entity;
        }
    }
}
