/*
 * Sets up a battle when the state starts. It closes any open talk UI, gathers the visible objects
 * reported by the culling manager, builds unit creation info from the battle config, and drops
 * non-allied entries that cannot path to the battle centre. It then creates the units, hides the
 * gathered objects, arranges player units, and turns units toward their nearest enemy. Finally it
 * places the battlefield projector and indicator and plays staggered appear animations, which send
 * FINISHED at the end. The hidden objects are reactivated on destroy, and the controller is
 * started when the state is disabled.
 */
using System.Collections.Generic;
using System.Linq;
using BehaviourMachine;
using Fenratro.Battle;
using Fenratro.Components;
using Fenratro.Features;
using Ninject;
using Fenratro.UI;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.AI;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// 初始化
    /// </summary>
    public class Initial : BattleStateMachine.BattleState
    {
        /// <summary>
        /// Injected through Ninject and read in Start, so it must be set before Start runs.
        /// </summary>
        [Inject]
        public ICullingManager Culler { private get; set; }

        /// <summary>
        /// Objects hidden for the battle and reactivated in OnDestroy.
        /// </summary>
        private HashSet<ObjectComponent> displayObjects = new HashSet<ObjectComponent>();
        /// <summary>
        /// When ShowEventCubeWhenBattle is set, event cubes are collected here instead of
        /// displayObjects, so they are not hidden.
        /// </summary>
        private HashSet<EventCubeObjectComponent> eventCubes = new HashSet<EventCubeObjectComponent>();
        [SerializeField]
        private LayerMask mask = default;

        [SerializeField]
        private GameObject projector = default;

        /// <summary>
        /// Filled in Start, then read again by PlayAppearAnimation.
        /// </summary>
        private List<BattleCreateInfo> creationInfo;

        [SerializeField]
        private bool next = default;

        private void Start()
        {
            if (fsm.uiManager.Get<UITalk>())
            {
                fsm.uiManager.Close<UITalk>();
            }

            var noData = Culler.Query(CullingLevel.NpcVisible);
            foreach (var item in noData)
            {
                ObjectComponent component = item.Owner?.GetBaseComponent<ObjectComponent>();
                // Missing or inactive objects are skipped, so only objects that are currently
                // shown get hidden and later restored.
                if (component == null || component.Object == null || component.Object.activeSelf == false)
                {
                    continue;
                }
                if (GameConfig.ShowEventCubeWhenBattle)
                {
                    if (component is EventCubeObjectComponent temp)
                    {
                        eventCubes.Add(temp);
                        continue;
                    }
                }
                displayObjects.Add(component);
            }

            creationInfo = fsm.Factory.GenerateBattleCreateInfo(fsm.Config, noData).ToList();
            if (fsm.Config.IncludeAroundUnit)
            {
                var updater = GetComponent<BattleNavMeshUpdater>();
                if (updater)
                {
                    // The navmesh around the battle position must be built before the reachability
                    // check below.
                    updater.Build(fsm.Config.Position, 0.6f);

                    var path = new NavMeshPath();
                    for (int i = 0; i < creationInfo.Count; i++)
                    {
                        // Player and companion entries are never removed, whether or not they can
                        // reach the centre.
                        if (creationInfo[i].UnitParty != Party.Player && creationInfo[i].UnitParty != Party.Companion)
                        {
                            if (!(NavMesh.CalculatePath(fsm.Config.Position, creationInfo[i].Position, BattleController.AreaMask, path) && path.status == NavMeshPathStatus.PathComplete))
                            {
                                Logger.LogError($"{creationInfo[i].Name} 無法到達 {fsm.Config.Position} 所以不參戰 !!");
                                // i-- makes the loop recheck index i, which now holds the entry
                                // shifted in by RemoveAt.
                                creationInfo.RemoveAt(i--);
                            }
                        }
                    }
                }
            }

            fsm.CreateBattleUnits(creationInfo, true);
            
            foreach (var item in displayObjects)
            {
                item.Object.SetActive(false);
            }

            // Positions are arranged first, so the facing step below uses the arranged positions.
            RearrangeUnitPosition(fsm.Controller.Unit);
            FacedToNearestEnemy();

            if (fsm.battlefieldProjector)
            {
                // For radius R, the projector sits R above the centre with height 2R and size R; R
                // = 5 gives y + 5, height 10, size 5. A non-positive radius moves it to the world
                // origin.
                if (fsm.Config.Radius > 0)
                {
                    fsm.battlefieldProjector.transform.position = fsm.Config.Position + Vector3.up * fsm.Config.Radius;
                    fsm.battlefieldProjector.SetHeight(fsm.Config.Radius * 2);
                    fsm.battlefieldProjector.SetSize(fsm.Config.Radius);
                }
                else
                {
                    fsm.battlefieldProjector.transform.position = Vector3.zero;
                }
            }

            if (fsm.battlefieldIndicator)
            {
                if (fsm.Config.Radius > 0)
                {
                    fsm.battlefieldIndicator.transform.position = fsm.Config.Position;
                    // The indicator is scaled to the battle diameter horizontally, with a fixed
                    // height of 40.
                    fsm.battlefieldIndicator.transform.localScale = new Vector3(fsm.Config.Radius * 2, 40, fsm.Config.Radius * 2);
                }
                else
                {
                    fsm.battlefieldIndicator.transform.position = Vector3.zero;
                }
            }
            
            PlayAppearAnimation();
        }

        /// <summary>
        /// Only player-party entries that are not the player tag and have AppearAnimation set are
        /// animated. Each starts Appear nearly frozen at speed 0.0001, then is released in turn
        /// after a random delay; FINISHED is sent after the last delay.
        /// </summary>
        async void PlayAppearAnimation()
        {
            var animators = new List<Animator>();
            for (int i = 0; i < creationInfo.Count; i++)
            {
                var creation = creationInfo[i];
                if (creation.UnitParty != Party.Player)
                {
                    continue;
                }
                if (creation.NpcId == GameConfig.PlayerTag)
                {
                    continue;
                }
                if (creation.AppearAnimation == false)
                {
                    continue;
                }    

                var component = fsm.Controller[creation.NpcId].Owner.GetComponent<BattleAnimationComponent>();
                if (component != null)
                {
                    var animator = component.Animator;
                    animator.Play(BattleAnimationComponent.State.Appear.ToString());
                    component.Animator.speed = 0.0001f;
                    animators.Add(animator);
                }
            }

            for (int i = 0; i < animators.Count; i++)
            {
                animators[i].speed = 1;
                // 讓單位在 0.05 ~ 0.33 秒內動身，避免粉塵特效聚在一起
                await new WaitForSeconds(Random.Range(0.05f, 0.33f));
            }

            SendEvent(GlobalBlackboard.FINISHED);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // The controller starts only when this state is left, after the appear animations have
            // been released.
            fsm.Controller.Start();
        }

        private void OnDestroy()
        {
            foreach (var item in displayObjects)
            {
                // The null-conditionals skip entries or objects that are already gone.
                item?.Object?.SetActive(true);
            }
        }

        [Button]
        public void FacedToNearestEnemy()
        {
            FacedToNearestEnemy(fsm.Controller.Unit);
        }

        public void FacedToNearestEnemy(List<BattleUnit> unit)
        {
            for (int i = 0; i < unit.Count; i++)
            {
                fsm.Controller.FacedToNearestEnemy(unit[i]);
            }
        }

        [Button]
        public void RearrangeUnitPosition()
        {
            RearrangeUnitPosition(fsm.Controller.Unit);
        }

        /// <summary>
        /// Calls fsm.RearrangeUnitPosition once per player unit, passing the whole list each time.
        /// </summary>
        public void RearrangeUnitPosition(List<BattleUnit> unit)
        {
            for (int i = 0; i < unit.Count; i++)
            {
                if (unit[i].UnitParty == Party.Player)
                {
                    fsm.RearrangeUnitPosition(unit, unit[i]);
                }
            }
        }
    }
}
