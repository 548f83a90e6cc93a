/*
 * Artemis template registered as "EventCubeTemplate", which EntityManager.GetTemplate selects when
 * an argument is an EventCubeItem. args[0] is the item, and an optional Vector3 in args[1]
 * replaces the item's position. The template adds an EventCubeObjectComponent and a
 * PositionComponent. Mouse boxes also get a TargetComponent holding the click action. Cubes
 * created on start build their object at once; all others are wired to a CullingComponent so the
 * object follows the player's distance.
 */
using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using System;
using UnityEngine;
using Fenratro.Audio;
using Fenratro.Events;
using Fenratro.Utility;

namespace Fenratro.Features
{
    [ArtemisEntityTemplate("EventCubeTemplate")]
    public class EventCubeTemplate : IEntityTemplate
    {
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {
            EventCubeItem item = args[0] as EventCubeItem;
            Vector3 position = args.Length > 1 ? (Vector3)args[1] : item.Position;
            Vector3 euler = item.EulerAngles;

            //預加載全Load
            bool isOnStart = GameConfig.IsLoadTriggerCubeOnStart && 
                item.EventMode == EventCubeMode.LayoutBox && item.ObjectName.IsNullOrEmpty();
            EventCubeObjectComponent objComp = new EventCubeObjectComponent(item, isOnStart);

            PositionComponent pos = new PositionComponent()
            {
                Position = position,
                Forward = euler
            };

            entity.AddComponent<EventCubeObjectComponent>(objComp);
            entity.AddComponent<PositionComponent>(pos);

            //滑鼠事件綁到各自Component 但是EventCube 隊列會把觸發事件發送給它 , 未來WorldUI 的事件 , 也是會觸發 Event
            //彩蛋事件不逼都要滑鼠提示
            if (item.EventMode == EventCubeMode.MouseEventBox)
            {
                TargetComponent obj = new TargetComponent(item.Name);
                if (item.ClickType != MouseClickType.None)
                {
                    if (item.Event != null)
                    {
                        // Places the entity and the mode into the event's variables so the event
                        // script can read which cube fired it.
                        item.Event.AddVariableIfNotFound<Entity>().SetValue(entity);
                        item.Event.AddVariableIfNotFound<Data.EventCubeMode>().SetValue(item.EventMode);
                    }

                    // The click action turns the player to face the cube, plays the sound for the
                    // click type, and runs CheckRepeat before evaluating the event, whose value it
                    // returns.
                    Func<object> action = () =>
                    {
                        //一定要固定 玩家碰觸時 面向物件
                        Game.PlayerFSM.FaceTo(pos.Position);

                        string soundPath = string.Empty;
                        // Click types other than these four play no sound.
                        switch (item.ClickType)
                        {
                            case MouseClickType.Dig:
                                soundPath = "Dig";
                                break;
                            case MouseClickType.Pick:
                                soundPath = "Pick";
                                break;
                            case MouseClickType.Collect:
                                soundPath = "Collect";
                                break;
                            case MouseClickType.Catch:
                                soundPath = "Catch";
                                break;
                        }
                        if (!soundPath.IsNullOrEmpty())
                        {
                            SoundEffect effect = new SoundEffect(soundPath);
                            effect.PlayOnce();
                        }
                        
                        if (item.Event != null)
                        {
                            objComp.CheckRepeat();
                            return item.Event.GetValue();
                        }
                        else
                        {
                            return null;
                        }
                    };
                    obj.ActionList.Add(item.ClickType, new TargetAction(item.ClickType, action));
                }
                entity.AddComponent<TargetComponent>(obj);
            }
            // On-start cubes get no culling because their object is created once here and, being
            // static, is ignored by ObjectReset and ObjectDestroy.
            if (!isOnStart)
            {
                CullingComponent cull = new CullingComponent();
                entity.AddComponent<CullingComponent>(cull);
                cull.OnCullingLevelIncrease += objComp.OnCullingLevelIncrease;
                cull.OnCullingLevelDecrease += objComp.OnCullingLevelDecrease;
            }
            else
            {
                objComp.CreateObject();
            }

            return entity;
        }
    }
}
