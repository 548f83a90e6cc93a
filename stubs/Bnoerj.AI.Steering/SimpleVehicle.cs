// Stand-in for Bnoerj.AI.Steering (SharpSteer, OpenSteer's port): a steered point vehicle and its steering behaviours, on UnityEngine vectors.
using System.Collections.Generic;
using UnityEngine;

namespace Bnoerj.AI.Steering
{
	public interface IVehicle
	{
		Vector3 Position { get; }
		Vector3 Forward { get; }
		Vector3 Velocity { get; }
		float Speed { get; }
		float Radius { get; }
	}

	public class SimpleVehicle : IVehicle
	{
		Vector3 forward = Vector3.forward;
		Vector3 smoothedAcceleration;
		float wanderSide, wanderUp;

		public Vector3 Position { get; set; }

		public Vector3 Forward { get { return forward; } set { forward = value; } }

		public Vector3 Side { get { return Vector3.Cross(Vector3.up, forward); } }

		public float Speed { get; set; }

		public Vector3 Velocity { get { return forward * Speed; } }

		public float Mass { get; set; } = 1f;

		public float Radius { get; set; } = 0.5f;

		public float MaxForce { get; set; } = 0.1f;

		public float MaxSpeed { get; set; } = 1f;

		// Force clipped to MaxForce, acceleration smoothed over frames, velocity clipped to MaxSpeed; heading follows the velocity.
		public void ApplySteeringForce(Vector3 force, float elapsedTime)
		{
			var acceleration = Vector3.ClampMagnitude(force, MaxForce) / Mass;
			if (elapsedTime > 0f)
			{
				float smoothRate = Mathf.Clamp(9f * elapsedTime, 0.15f, 0.4f);
				smoothedAcceleration = Vector3.Lerp(smoothedAcceleration, acceleration, smoothRate);
			}
			var velocity = Vector3.ClampMagnitude(Velocity + smoothedAcceleration * elapsedTime, MaxSpeed);
			Speed = velocity.magnitude;
			Position += velocity * elapsedTime;
			if (Speed > 0f)
				forward = velocity / Speed;
		}

		public void ApplyBrakingForce(float rate, float deltaTime)
		{
			float braking = Mathf.Min(Speed * rate, MaxForce);
			Speed -= braking * deltaTime;
		}

		public Vector3 PredictFuturePosition(float predictionTime) { return Position + Velocity * predictionTime; }

		public Vector3 SteerForSeek(Vector3 target) { return target - Position - Velocity; }

		// Random walk of the side and up offsets.
		public Vector3 SteerForWander(float dt)
		{
			float speed = 12f * dt;
			wanderSide = Mathf.Clamp(wanderSide + (Random.value * 2f - 1f) * speed, -1f, 1f);
			wanderUp = Mathf.Clamp(wanderUp + (Random.value * 2f - 1f) * speed, -1f, 1f);
			return Side * wanderSide + Vector3.up * wanderUp;
		}

		bool InBoidNeighborhood(IVehicle other, float minDistance, float maxDistance, float cosMaxAngle)
		{
			if (other == this)
				return false;
			var offset = other.Position - Position;
			float distanceSquared = offset.sqrMagnitude;
			if (distanceSquared < minDistance * minDistance)
				return true;
			if (distanceSquared > maxDistance * maxDistance)
				return false;
			return Vector3.Dot(forward, offset / Mathf.Sqrt(distanceSquared)) > cosMaxAngle;
		}

		public Vector3 SteerForAlignment(float maxDistance, float cosMaxAngle, List<IVehicle> flock)
		{
			var steering = Vector3.zero;
			int neighbors = 0;
			foreach (var other in flock)
				if (InBoidNeighborhood(other, Radius * 3f, maxDistance, cosMaxAngle))
				{
					steering += other.Forward;
					neighbors++;
				}
			return neighbors > 0 ? (steering / neighbors - forward).normalized : steering;
		}

		public Vector3 SteerForCohesion(float maxDistance, float cosMaxAngle, List<IVehicle> flock)
		{
			var steering = Vector3.zero;
			int neighbors = 0;
			foreach (var other in flock)
				if (InBoidNeighborhood(other, Radius * 3f, maxDistance, cosMaxAngle))
				{
					steering += other.Position;
					neighbors++;
				}
			return neighbors > 0 ? (steering / neighbors - Position).normalized : steering;
		}

		// Away from any neighbour already overlapping; else sideways from the one that would pass closest soonest.
		public Vector3 SteerToAvoidNeighbors(float minTimeToCollision, List<IVehicle> others)
		{
			foreach (var other in others)
			{
				if (other == this)
					continue;
				var offset = other.Position - Position;
				if (offset.magnitude < Radius + other.Radius)
					return -offset + forward * Vector3.Dot(offset, forward);
			}
			IVehicle threat = null;
			Vector3 threatAtApproach = Vector3.zero;
			float minTime = minTimeToCollision;
			foreach (var other in others)
			{
				if (other == this)
					continue;
				float time = NearestApproachTime(other);
				if (time >= 0f && time < minTime)
				{
					var mine = Position + Velocity * time;
					var his = other.Position + other.Velocity * time;
					if (Vector3.Distance(mine, his) < Radius * 2f)
					{
						minTime = time;
						threat = other;
						threatAtApproach = his;
					}
				}
			}
			if (threat == null)
				return Vector3.zero;
			float steer;
			float parallelness = Vector3.Dot(forward, threat.Forward);
			if (parallelness < -0.707f)
				steer = Vector3.Dot(threatAtApproach - Position, Side) > 0f ? -1f : 1f;
			else if (parallelness > 0.707f)
				steer = Vector3.Dot(threat.Position - Position, Side) > 0f ? -1f : 1f;
			else if (threat.Speed <= Speed)
				steer = Vector3.Dot(Side, threat.Velocity) > 0f ? -1f : 1f;
			else
				steer = 0f;
			return Side * steer;
		}

		float NearestApproachTime(IVehicle other)
		{
			var relativeVelocity = other.Velocity - Velocity;
			float relativeSpeed = relativeVelocity.magnitude;
			if (relativeSpeed == 0f)
				return 0f;
			return Vector3.Dot(relativeVelocity / relativeSpeed, Position - other.Position) / relativeSpeed;
		}
	}
}
