/*
 * Keeps a steerer still: each update applies braking at rate 2 and returns no steering force, so
 * the steerer slows to rest where it stands.
 */
using Bnoerj.AI.Steering;
using Fenratro.Data.Graph;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Fenratro.Features.Steering
{
    public class StandingStrategy : SteererStrategy
    {
        public StandingStrategy(SteererComponent steerer, bool resetPosition = false)
            : base(steerer, resetPosition, useCurrentPosition: false) { }

        public override Vector3 CalculateForce(float elapsedTime)
        {
            owner.ApplyBrakingForce(2f, elapsedTime);
            return Vector3.zero;
        }
    }
}
