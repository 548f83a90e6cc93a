/*
 * Base class for event handlers: construction registers the handler with the router, and Remove or
 * finalization unregisters it.
 */
using System;

namespace Fenratro.Events
{
    public class GlobalEventHandler<T> : IEventListener<T>, IEventListener where T : EventArgs
    {
        protected EventRouter router;

        public GlobalEventHandler(EventRouter router)
        {
            this.router = router;
            this.router.AddListener<T>(this);
        }

        ~GlobalEventHandler()
        {
            this.router.RemoveListener<T>(this);
        }

        public void OnEvent(EventArgs e)
        {
            // The as cast yields null for an argument of another type, so overrides receive null
            // instead of an exception.
            this.OnEvent(e as T);
        }

        public virtual void OnEvent(T e)
        {
        }

        public virtual void Remove()
        {
            this.router.RemoveListener(this);
            // Suppressing finalization stops the destructor from unregistering a second time.
            GC.SuppressFinalize(this);
        }
    }
}
