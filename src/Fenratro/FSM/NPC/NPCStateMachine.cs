/*
 * State machine attached to one NPC entity. OnEnabled caches the entity, steerer, GameObject and
 * animator that the states use. When the entity carries CharacterData, it also sets the animator's
 * Weapon pose and keeps it updated on equipment changes and on TakeWeaponMode changes. OnDisabled
 * detaches those handlers and destroys the machine's GameObject. The string constants are the
 * event names that states send to switch between each other.
 */
using BehaviourMachine;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Steering;
using Fenratro.Utility;
using System;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    public class NPCStateMachine : GameStateMachine, IGameComponent
    {
        /// <summary>
        /// States pass these names to SendEvent to trigger transitions.
        /// </summary>
        public const string MOVE = "MOVE";
        public const string INTERRUPT = "INTERRUPT";
        public const string TALK = "TALK";
        public const string TALKEND = "TALKEND";
        public const string GOINGTARGET = "GOINGTARGET";
        public const string SCHEDULERMOVE = "SCHEDULERMOVE";

        internal const float SpeedThreshold = 0.05f;
        /// <summary>
        /// A distance of 0.2 stored squared, so it can be compared with sqrMagnitude without a
        /// square root.
        /// </summary>
        internal const float SqrThreshold = 0.2f * 0.2f;

        /// <summary>
        /// Raised only through OnMoveComplete.
        /// </summary>
        public event Action MoveComplete;

        [SerializeField]
        internal bool IsTurn;

        /// <summary>
        /// Cached by OnEnabled. The states read these without null checks on Entity.
        /// </summary>
        internal Artemis.Entity Entity { get; set; }
        internal SteererComponent Steerer { get; set; }
        internal GameObject Object { get; set; }
        internal Animator Animator { get; set; }

        internal CharacterData CharacterComp { get; set; }

        /// <summary>
        /// Inspector target used only by the MoveTest button.
        /// </summary>
        [SerializeField]
        private Vector3 target;

        /// <summary>
        /// The entity must have an NpcObjectComponent, or these lookups fail. The Animator comes
        /// from the NPC's GameObject, not from this machine's.
        /// </summary>
        public void OnEnabled(Artemis.Entity e)
        {
            Entity = e;
            Steerer = e.GetComponent<SteererComponent>();
            Object = e.GetComponent<NpcObjectComponent>().Object;
            IsTurn = e.GetComponent<NpcObjectComponent>().Npc.IsTurn;
            Animator = Object.GetComponent<Animator>();
            if (e.HasComponent<CharacterData>())
            {
                CharacterComp = e.GetComponent<CharacterData>();

                // Sets the starting pose before subscribing, so the animator is correct even if no
                // change event ever arrives.
                CheckWeapon();

                CharacterComp.Equip.ValueChanged += ChangeEquipment;
                CharacterComp.Character.PropertyChanged += Character_PropertyChanged;
            }
        }

        private void Character_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Character.TakeWeaponMode))
            {
                CheckWeapon();
            }
        }

        /// <summary>
        /// Unsubscribing before the destroy stops later equipment or character changes from calling
        /// CheckWeapon on a destroyed machine.
        /// </summary>
        public void OnDisabled(Artemis.Entity e)
        {
            if (CharacterComp != null)
            {
                CharacterComp.Equip.ValueChanged -= ChangeEquipment;
                CharacterComp.Character.PropertyChanged -= Character_PropertyChanged;
            }
            gameObject.Destroy();
        }

        protected override void OnEnableState(InternalStateBehaviour childState)
        {
            base.OnEnableState(childState);
        }

        protected override void OnDisableState(InternalStateBehaviour childState)
        {
            base.OnDisableState(childState);
        }

        /// <summary>
        /// An event can only be invoked from its declaring class, so other code raises MoveComplete
        /// through this method.
        /// </summary>
        internal void OnMoveComplete()
        {
            MoveComplete?.Invoke();
        }

        [Button]
        public void MoveTest()
        {
            // Only Target is set, so Speed stays 1 and OnComplete is null.
            SendEvent(MOVE, new MoveEventArgs()
            {
                Target = target
            });
        }

        [Button("動畫查詢")]
        public void InfoAni()
        {
            string info = Entity.GetComponent<NpcObjectComponent>().Npc.DefaultAnimation;
            Logger.LogError($"{name}  {info}");
        }

        /// <summary>
        /// Applies the same weapon-slot filter as ChangeEquipment.
        /// </summary>
        private void RemoveEquipment(EquipType type)
        {
            if (type != EquipType.MajorWeapon && type != EquipType.MinorWeapon)
            {
                return;
            }

            CheckWeapon();
        }

        /// <summary>
        /// Only the major and minor weapon slots affect the pose. Changes to other slots are
        /// ignored.
        /// </summary>
        private void ChangeEquipment(EquipType type, InventoryEx equip)
        {
            if (type != EquipType.MajorWeapon && type != EquipType.MinorWeapon)
            {
                return;
            }

            CheckWeapon();
        }

        /// <summary>
        /// The pose's enum value is written to the float Weapon parameter. For example, a pose
        /// value of 2 sets 2.0.
        /// </summary>
        private void CheckWeapon()
        {
            TakeWeaponPose taw = Weapon.CheckWeapon(CharacterComp.Character);
            Animator.SetFloat(NpcAnimationComponent.Params.Weapon, (int)taw);
        }
    }
}
