/*
 * Assembles an NPC entity from an NpcItem, optional EntitySaveData and an updater passed in args.
 * It creates the core components from the item, sets position and facing, wires the culling events
 * straight to the NpcObjectComponent, and adds everything to the entity. It then sets up behaviour
 * or a talk target, loads any saved state, and attaches character data when it is available.
 */
using System;
using UnityEngine;
using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Features.Steering;
using Fenratro.Utility;

namespace Fenratro.Features
{
    [ArtemisEntityTemplate("NpcTemplate")]
    public class NpcTemplate : IEntityTemplate
    {
        /// <summary>
        /// Npc 物件的組件設定
        /// </summary>
        /// <param name="args">args[0]=NpcItem
        /// args[1]=EntitySaveData
        /// args[2]=updater</param>
        /// <returns></returns>
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {
            NpcItem item = args[0] as NpcItem;
            Vector3 vPosition = item.Position;
            // Rotation is a yaw in degrees about the Y axis, applied to forward, so 90 gives +X
            // and 0 gives +Z.
            Vector3 dir = Quaternion.Euler(0, item.Rotation, 0) * Vector3.forward;
            // save is null when args[1] is null or is not EntitySaveData.
            EntitySaveData save = args[1] != null ? args[1] as EntitySaveData : null;
            UpdaterManager.Updater updater = args[2] as UpdaterManager.Updater;
            
            NpcObjectComponent objectComponent = new NpcObjectComponent(item);
            SteererComponent steerer = new SteererComponent(item.Position);
            PositionComponent pos = new PositionComponent();
            InteractiveComponent interactive = new InteractiveComponent(item.Behaviour);
            TargetComponent targetable = new TargetComponent(item.Name);
            CullingComponent culling = new CullingComponent();
            MoveItemComponent moveItem = new MoveItemComponent(item.MoveItem);
            SchedulerComponent scheduler = new SchedulerComponent(updater)
            {
                NextIndex = 0,
                SchedulerId = item.DefScheduleId
            };
            
            pos.Position = vPosition;
            pos.Forward = dir;
            // Subscribed here because ObjectComponent does not subscribe itself to culling events
            // in its OnEnabled.
            culling.OnCullingLevelIncrease += objectComponent.OnCullingLevelIncrease;
            culling.OnCullingLevelDecrease += objectComponent.OnCullingLevelDecrease;

            entity.AddComponent(objectComponent);
            entity.AddComponent(culling);
            entity.AddComponent(targetable);
            entity.AddComponent(pos);
            entity.AddComponent(interactive);
            entity.AddComponent(moveItem);
            entity.AddComponent(scheduler);

            // A save marked as removed skips behaviour setup and falls through to the talk-target
            // branch when a TalkItem exists.
            bool isRemove = false;
            if (save != null)
            {
                isRemove = save.IsRemove;
            }
            if (!isRemove && item.BehaviourNodes.HasData())
            {
                objectComponent.RegisterBehavior();
                objectComponent.UpdateBehavior();
            }
            else if (item.TalkItem != null)
            {
                objectComponent.InitialTargetComponent();
            }
            
            if (save != null)
            {
                // Loading runs after all components are added and behaviour is set up.
                entity.Load(save);
            }

            // The inner catch logs failures in looking up or building CharacterData, and the outer
            // catch logs anything else. In either case the entity is still returned, only without
            // CharacterData.
            try
            {
                string charId = item.CharacterId;
                if (item.CharacterItem != null)
                {
                    try
                    {
                        CharacterData charData = new CharacterData(Game.Character[charId]);
                        entity.AddComponent(charData);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError($"NpcItem 中的 CharacterId  發生問題: {e}");
            }

            return entity;
        }
    } // class
} // namespace
