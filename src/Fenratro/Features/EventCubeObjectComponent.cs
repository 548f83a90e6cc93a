/*
 * Manages the scene GameObject of an event-cube entity as the culling distance to the player
 * changes. Moving inside the NpcPool distance creates or reactivates the object, provided the
 * timer and condition pass, and moving inside Near raises PlayerEnter. Moving back out undoes each
 * of these steps. The object is loaded either through the world preloader, which later calls
 * CreateEventCubePreload, or through a CreateObjectEventArgs request. Both paths end in
 * OnObjectCreated and then SetObject, which wires the object up as a mouse box or as a trigger
 * collider. The objLoading flag stops a second load from starting while one is still running, and
 * static cubes keep their object through resets and destroys.
 */
using Artemis;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility.Pool;
using BehaviourMachine;
using Fenratro.Flow;
using System;
using UnityEngine;
using Fenratro.FSM.Main;
using Fenratro.Audio;
using Logger = Fenratro.Logger;
using Fenratro.Utility;
using Fenratro.Components;

namespace Fenratro.Features
{
    public class EventCubeObjectComponent : Features.ObjectComponent
    {
        public EventCubeItem EventCube { get; private set; }
        /// <summary>
        /// Set by the template for layout boxes that are created at start; OnDisabled clears it so
        /// the object can be destroyed normally.
        /// </summary>
        public bool IsStatic { get; private set; } = false;

        public EventCubeObjectComponent(EventCubeItem item, bool isStatic = false)
        {
            EventCube = item;
            IsStatic = isStatic;
        }

        /// <summary>
        /// Fires when the distance shrinks past a threshold. For example, with a threshold of 50,
        /// prev 60 and curr 40 gives 60 &gt; 50 &gt;= 40, so the cube counts as entered.
        /// </summary>
        public override void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            if (prevDistance > CullValue(CullingLevel.NpcPool) && CullValue(CullingLevel.NpcPool) >= currDistance)
            {
                // InCulling is set even when the condition fails and no object is made.
                InCulling = true;
                if (CheckCondition())
                {
                    if (Object != null)
                    {
                        Object.SetActive(true);
                    }
                    else
                    {
                        CreateObject();
                    }
                }
            }
            // If the object is still loading at this point, SetObject raises the enter event
            // itself once the object arrives.
            if (prevDistance > CullValue(CullingLevel.Near) && CullValue(CullingLevel.Near) >= currDistance)
            {
                if (Object != null)
                {
                    PlayerEnterEvent();
                }
            }
        }

        public override void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            // The mirror case: prev <= threshold < curr. PlayerLeaveEvent filters by mode itself,
            // so it is called without checking the object.
            if (prevDistance <= CullValue(CullingLevel.Near) && CullValue(CullingLevel.Near) < currDistance)
            {
                PlayerLeaveEvent();
            }
            if (prevDistance <= CullValue(CullingLevel.NpcPool) && CullValue(CullingLevel.NpcPool) < currDistance)
            {
                InCulling = false;
                if (Object != null)
                {
                    Object.SetActive(false);
                }
            }
        }

        //只能被Player檢查
        public void CheckRepeat()
        {
            // Stealing through a mouse box takes 1 Moral from the player.
            if (EventCube.EventMode == EventCubeMode.MouseEventBox && EventCube.ClickType == MouseClickType.Steal)
            {
                var player = Game.PlayData.Player;
                player.AddProperty(CharacterProperty.Moral, -1);
            }
            if (!EventCube.IsRepeat)
            {
                // A one-shot cube is not deleted; its position and object are moved to the origin
                // instead.
                Owner.GetComponent<PositionComponent>().Position = Vector3.zero;
                if (Object)
                {
                    Object.transform.position = Vector3.zero;
                }
            }
            else
            {
                SetTimer(EventCube.Hours);
            }
        }

        private void SetTimer(int duration)
        {
            // With zero or negative hours nothing happens, so a repeatable cube with Hours 0 keeps
            // its object and can be triggered again at once.
            if (duration <= 0) return;

            // Writes a blackboard time flag named after the cube Id; CheckTimer reads the same
            // flag before the object may come back.
            new SetTimeBlackboardAction()
            {
                flagName = EventCube.Id,
                hours = duration
            }.GetValue();
            ObjectDestroy();
        }

        private bool CheckTimer()
        {
            // A cube with no flag on the blackboard has never been timed out and passes.
            if (!Game.Blackboard.EntryList().ContainsKey(EventCube.Id))
            {
                return true;
            }
            var checkTimeBlackboard = new CheckTimeBlackboardAction();
            checkTimeBlackboard.flagName = EventCube.Id;
            return checkTimeBlackboard.CheckTime();
        }

        public override void ObjectReset()
        {
            if (IsStatic)
            {
                return;
            }
            base.ObjectReset();
        }

        public override void OnDisabled(Entity e)
        {
            IsStatic = false;
            base.OnDisabled(e);
        }

        /// <summary>
        /// Static cubes are never torn down here. Other cubes return their object to the pool if it
        /// has a PooledObject, or destroy it otherwise, then raise the leave and destroy
        /// notifications and drop any preloader registration.
        /// </summary>
        internal override void ObjectDestroy()
        {
            if (IsStatic)
            {
                return;
            }
            if (Object != null)
            {
                if (Owner.HasComponent<StealNoticeBillboardComponent>())
                {
                    Owner.RemoveComponent<StealNoticeBillboardComponent>();
                }

                if (Object.GetComponent<PooledObject>() != null)
                {
                    ObjectPoolManager.Instance.ReturnObjectToPool(Object);
                }
                else
                {
                    Fenratro.Utility.Extensions.Destroy(Object);
                }

                // Object is cleared before the notifications run, so handlers see the cube as
                // having no object.
                Object = null;
                PlayerLeaveEvent();
                OnDestroy?.Invoke(EventCube.Id, Owner);
                if (GameConfig.PreloadEventCube)
                {
                    Game.WorldPreLoader.UnRegistered(loader);
                    loader = null;
                }
            }
        }

        private void PlayerLeaveEvent()
        {
            if (EventCube.EventMode == EventCubeMode.MouseEventBox && EventCube.ClickType != MouseClickType.None)
            {
                PlayerLeave?.Invoke(Owner);
            }
        }

        private void PlayerEnterEvent()
        {
            if (EventCube.EventMode == EventCubeMode.MouseEventBox && EventCube.ClickType != MouseClickType.None)
            {
                PlayerEnter?.Invoke(Owner);
            }
        }

        protected override bool CheckCondition()
        {
            // The timer is checked first, so the Condition is not evaluated or logged while the
            // cube is on cooldown.
            if (!CheckTimer()) return false;

            if (EventCube.Condition != null)
            {
                bool flag = EventCube.Condition.GetValue<bool>();
                string condString = EventCube.Condition.ToString();
                Logger.Log($"EventBox : {EventCube.Id} 條件 : {condString} 是否通過 : {flag}");
                if (!flag)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Callback given to the world preloader. It applies the same guards as the direct path in
        /// CreateObject but fetches the model from the pool asynchronously.
        /// </summary>
        public void CreateEventCubePreload()
        {
            if (objLoading)
            {
                return;
            }

            if (IsStatic && Object != null)
            {
                return;
            }
            //沒有模型
            if (string.IsNullOrEmpty(EventCube.ObjectName) || EventCube.EventMode == EventCubeMode.LayoutBox)
            {
                Logger.Log($"創造 EventBox : {EventCube.Id}");
                SetObject(new GameObject());
                return;
            }

            objLoading = true;
            ObjectPoolManager.Instance.GetObjectFromPoolAsync(EventCube.ObjectName, 
                (go) => 
                {
                    OnObjectCreated(go);
                });
        }

        public override void CreateObject()
        {
            if (GameConfig.PreloadEventCube)
            {
                // A non-null loader means a preload is already queued. The current distance to the
                // player is passed along with the registration.
                if (loader != null) return;

                float distence = Vector3.Distance(Owner.GetComponent<PositionComponent>().Position, Game.PlayData.PlayerPostioion);
                loader = Game.WorldPreLoader.Registered(PreLoaderType.EventBox, distence, CreateEventCubePreload);

                return;
            }

            if (objLoading)
            {
                return;
            }

            if (IsStatic && Object != null)
            {
                return;
            }
            //沒有模型
            if (string.IsNullOrEmpty(EventCube.ObjectName) || EventCube.EventMode == EventCubeMode.LayoutBox)
            {
                Logger.Log($"創造 EventBox : {EventCube.Id}");
                SetObject(new GameObject());
                return;
            }

            objLoading = true;
            var priority = CreateObjectEventArgs.CreatePriority.LevelOne;
            if(!GameConfig.IsMovieWaitNpc)
            {
                priority = EventCube.EventMode == EventCubeMode.LayoutBox ? CreateObjectEventArgs.CreatePriority.LevelThree: CreateObjectEventArgs.CreatePriority.LevelOne;
            }
            Game.Event.Send(new CreateObjectEventArgs
            {
                Priority = priority,
                Path = EventCube.ObjectName,
                Completed = OnObjectCreated,
            });
        }

        /// <summary>
        /// Any result that is not a GameObject, null included, goes down the failure path.
        /// objLoading is cleared in both cases.
        /// </summary>
        private void OnObjectCreated(object obj)
        {
            if (obj is GameObject newobj)
            {
                OnLoadSucceed(EventCube.ObjectName, newobj);
            }
            else
            {
                OnLoadFailed(EventCube.ObjectName);
            }
            objLoading = false;
        }

        private void SetObject(GameObject go)
        {
            Object = go;

            PositionComponent pos = Owner.GetComponent<PositionComponent>();
            Object.transform.position = pos.Position;
            Object.transform.eulerAngles = pos.Forward;
            Object.name = EventCube.Id;

            OnCreated?.Invoke(EventCube.Id, Owner);
            //事件分兩類 : 碰撞觸發 , 滑鼠滑動觸發
            //1. 滑鼠提示
            //2. Blocking 
            if (EventCube.EventMode == EventCubeMode.MouseEventBox)
            {
                //創出來的偏移
                Object.transform.localScale = EventCube.ObjectScale;
                // int.MaxValue means no culling level has been reached yet, which gives distance 0
                // and no enter event. A level between Closest and Near, inclusive, means the
                // player crossed Near while the model was still loading.
                int lastIndex = Owner.GetComponent<CullingComponent>().CurrentLevelIndex;
                int prevDistance = lastIndex == int.MaxValue ? 0 : (int)CullingManager.GetValueByIndex(lastIndex);
                if (prevDistance > 0)
                {
                    int closestDistance = (int)CullingManager.GetValueByLevel(CullingLevel.Closest);
                    int nearDistance = (int)CullingManager.GetValueByLevel(CullingLevel.Near);
                    if (prevDistance.Between(closestDistance, nearDistance, true))
                    {
                        PlayerEnterEvent();
                    }
                }
            }
            else
            {
                //不能把Component 直接附加在物件上
                Object.layer = LayerMask.NameToLayer("EventCube");
                BoxCollider collider = Object.AddComponentIfNotExist<BoxCollider>();
                collider.isTrigger = true;
                // The collider size is SizeScale times ObjectScale per axis; for example, (2,1,1)
                // and (1.5,1,1) give (3,1,1).
                collider.size = new Vector3(EventCube.SizeScale.x * EventCube.ObjectScale.x,
                    EventCube.SizeScale.y * EventCube.ObjectScale.y, EventCube.SizeScale.z * EventCube.ObjectScale.z);

                Trigger trigger = Object.AddComponentIfNotExist<Trigger>();
                trigger.detectTag = GameConfig.PlayerTag;
                if (EventCube.Event != null)
                {
                    trigger.triggerEnter = new Events.TriggerEvent();
                    trigger.triggerEnter.AddListener(OnTriggerEnter);
                }

                if (EventCube.LeaveEvent != null)
                {
                    trigger.triggerExit = new Events.TriggerEvent();
                    trigger.triggerExit.AddListener(OnTriggerExit);
                }
            }

            SetAmbientSound(Object);

            // Tells the preloader that this queued load has finished.
            if(GameConfig.PreloadEventCube&&loader!=null)
            {
                loader.OnCompele?.Invoke();
            }
        }

        private void OnTriggerEnter(Collider collider)
        {
            // Triggers are ignored outside the InGame state.
            if (!(Game.FSM.enabledState is InGame))
            {
                return;
            }
            if (EventCube.Event == null)
            {
                return;
            }

            // A static cube keeps its collider permanently, so its condition is checked again on
            // every entry, and ResetNPCAction runs before its event.
            if (IsStatic && !CheckCondition()) return;

            if (IsStatic)
            {
                new ResetNPCAction().GetValue();
            }
            EventCube.Event.GetValue();
            // CheckRepeat runs after the event, so a one-shot cube is moved away and a repeatable
            // one starts its timer.
            CheckRepeat();
        }

        private void OnTriggerExit(Collider collider)
        {
            if (!(Game.FSM.enabledState is InGame))
            {
                return;
            }
            if (EventCube.LeaveEvent == null)
            {
                return;
            }

            if (IsStatic && !CheckCondition()) return;

            if (IsStatic)
            {
                new ResetNPCAction().GetValue();
            }
            EventCube.LeaveEvent.GetValue();
            CheckRepeat();
        }

        /// <summary>
        /// The clip loops, is fully 3D (spatialBlend 1) and plays through the Ambient output. A
        /// missing path or clip only skips the sound.
        /// </summary>
        private void SetAmbientSound(GameObject go)
        {
            if (string.IsNullOrEmpty(EventCube.AmbientPath))
            {
                return;
            }
            AudioClip clip = Game.Resource.Load<AudioClip>(EventCube.AmbientPath);
            if (clip == null)
            {
                Logger.Log("找不到音檔，無法掛上環境音" + EventCube.AmbientPath);
                return;
            }
            //設定音效來源
            AudioSource source = go.AddComponentIfNotExist<AudioSource>();
            source.loop = true;
            source.spatialBlend = 1;
            Game.Audio.SetOutput(source, GameAudioType.Ambient);
            source.clip = clip;
            source.Play();
        }

        private void OnLoadSucceed(string name, GameObject go) => SetObject(go);

        private void OnLoadFailed(string name)
        {
            Logger.LogError($"MouseEvent  {name} load failed !!");
            // When the load fails, a cube primitive stands in, so SetObject still runs and the
            // trigger or mouse wiring is still set up.
            SetObject(GameObject.CreatePrimitive(PrimitiveType.Cube));
        }
    }
}
