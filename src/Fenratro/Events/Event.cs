/*
 * Interfaces for routing EventArgs-based events: listeners register with a router per event type,
 * and the router offers Send with an optional buffered flag plus an Update method.
 */
using System;

using Fenratro.Utility;

namespace Fenratro.Events
{
    public interface IEventListener
    {
        void OnEvent(EventArgs e);
    }

    /// <summary>
    /// This extends the non-generic listener, so an implementer supplies both OnEvent overloads.
    /// </summary>
    public interface IEventListener<T> : IEventListener where T : EventArgs
    {
        void OnEvent(T e);
    }

    public interface IEventRouter
    {
        void AddListener<T>(IEventListener<T> listener) where T : EventArgs;
        void RemoveListener<T>(IEventListener<T> listener) where T : EventArgs;

        void Send<T>(T e) where T : EventArgs;
        void Send<T>(T e, bool buffered) where T : EventArgs;

        void Update();
    }
}
