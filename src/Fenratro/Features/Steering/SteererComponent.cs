/*
 * Moves an agent each frame with whichever steering strategy is current. Update asks that strategy
 * for a force, flattens it, applies it, then moves the agent's proximity-database token to the new
 * position. The public commands each replace the strategy, and the MoveTo strategy switches to
 * standing and raises Finished when it is done. Update needs strategy and token to be set first.
 */
using System;
using Artemis;
using Artemis.Interface;
using Bnoerj.AI.Steering;
using DG.Tweening;
using Fenratro.Data.Graph;
using UnityEngine;

namespace Fenratro.Features.Steering
{
    public class SteererComponent : SimpleVehicle, IComponent
    {
        public event Action Finished;
        internal SteererStrategy strategy;

        public eSteererMode Mode { get; set; }

        internal StreetGraph graph;

        internal ITokenForProximityDatabase<IVehicle> token;

        public SteererComponent()
        {
            MaxSpeed = 2f;
            MaxForce = 4f;
        }

        public SteererComponent(Vector3 position) : this()
        {
            Position = position;
        }

        public void Update(float currentTime, float elapsedTime)
        {
            var force = strategy.CalculateForce(elapsedTime);
            // Zeroing y drops any vertical part of the force, so only horizontal steering is
            // applied.
            force.y = 0f;
            ApplySteeringForce(force, elapsedTime);
            // The token is updated after the move so that neighbour lookups see the new position.
            token.UpdateForNewPosition(Position);
        }

        public void Wander()
        {
            strategy = new WalkerStrategy(this, true, true);
        }

        public void MoveTo(Vector3 target)
        {
            var pwStrategy = new PurposefulWalkerStrategy(this, target);
            pwStrategy.Finished += OnFinished;
            strategy = pwStrategy;
        }

        void OnFinished()
        {
            // Standing is set before Finished is raised, so a handler that issues a new command
            // keeps its strategy.
            strategy = new StandingStrategy(this);
            Finished?.Invoke();
        }

        public void Follow(SteererComponent target)
        {
            strategy = new FollowerStrategy(this) { Target = target };
        }

        public void WalkArea(eAreaType type)
        {
            strategy = new AreaWalkerStrategy(this, type);
        }

        public void Idle()
        {
            strategy = new StandingStrategy(this);
        }

        public void Draw()
        {
            strategy?.Draw();
        }
    }
}
