/*
 * Resolves a plain attack by subtracting a fixed value from each target's HP. It raises death
 * events and removes units that stay at or below zero HP, and plays hurt animations on the rest.
 * It then waits once for the longest of those animations, so all targets animate together.
 */
using System.Collections.Generic;

using Fenratro.Data;
using Fenratro.Features;

using UnityEngine;
using System.Threading.Tasks;

namespace Fenratro.Battle
{
    public class SimpleAttackStrategy : BattleProcessStrategy
    {
        public SimpleAttackStrategy(BattleController controller, Data.IDataProvider data, Resource.IResourceProvider resource) : base(controller, data, resource)
        {
        }

        public override async Task Process(AttackEventArgs simpleAttackEvent)
        {
            if (simpleAttackEvent is SimpleAttackEventArgs simpleAttack)
            {
                // A null or empty target list ends the attack with no effect.
                if (simpleAttack.Target == null || simpleAttack.Target.Length == 0) { return; }
                float time = 0f;
                for (int i = 0; i < simpleAttack.Target.Length; i++)
                {
                    BattleUnit target = simpleAttack.Target[i];
                    // The attacker is never damaged by its own attack, even when listed as a
                    // target.
                    if (target == simpleAttack.Attacker) { continue; }
                    target.HP -= simpleAttack.Value;
                    controller.Print(target, MessageType.Normal, "MsgReceiveDamage", simpleAttack.Attacker, target, simpleAttack.Value);
                    // BeforeDead fires first and HP is checked again afterwards, so a handler that
                    // raises HP back above zero turns the death into a hurt animation.
                    if (target.HP <= 0)
                    {
                        target.OnEvent(BattleEventType.BeforeDead);
                        if (target.HP <= 0)
                        {
                            // Die returns a duration. With a 1.2 death and a 0.5 hurt, time ends
                            // at 1.2.
                            time = Mathf.Max(time, target.Die());
                            controller.Remove(target);
                            controller.Print("MsgUnitDead", target);
                            target.OnEvent(BattleEventType.AfterDead);
                            // The attacker is told which unit it defeated.
                            simpleAttack.Attacker.OnEvent(BattleEventType.Pwnd, target);
                        }
                        else
                        {
                            time = Mathf.Max(time, PlayHurt(target));
                        }
                    }
                    else
                    {
                        time = Mathf.Max(time, PlayHurt(target));
                    }
                }
                // Waits once for the longest collected duration, not for each target in turn.
                await time;
            }
        }

        /// <summary>
        /// 角色受傷
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        private float PlayHurt(BattleUnit unit)
        {
            // With no animation component the hurt step takes no time, and 0 is returned.
            var an = unit.Owner.GetComponent<BattleAnimationComponent>();
            if (an != null)
            {
                var clip = an[BattleAnimationComponent.State.Hurt];
                // Sets the hurt flag and reports the clip's length so the caller can wait for it.
                an.Hurt = true;
                return clip.length;
            }
            return 0;
        }

    }
}
