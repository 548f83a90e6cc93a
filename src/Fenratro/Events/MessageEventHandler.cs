/*
 * Declares concrete serializable UnityEvent subclasses for no-argument, GameObject, float, trigger
 * Collider and Collision callbacks, so these event types can be serialized and wired in the Unity
 * inspector.
 */
using System;
using DG.Tweening;
using Fenratro.Components;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Events
{
    [Serializable]
    public class VoidEvent : UnityEngine.Events.UnityEvent
    {
    }

    [Serializable]
    public class GameObjectEvent : UnityEngine.Events.UnityEvent<GameObject>
    {
    }

    [Serializable]
    public class FloatEvent : UnityEngine.Events.UnityEvent<float>
    {
    }

    [Serializable]
    public class TriggerEvent : UnityEngine.Events.UnityEvent<Collider>
    {
    }

    [Serializable]
    public class CollisionEvent : UnityEngine.Events.UnityEvent<Collision>
    {
    }
}
