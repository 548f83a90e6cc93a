/*
 * Routes EventArgs objects to listeners registered under their exact runtime type. Listeners are
 * stored per type as weak references, and Send calls each live one and prunes any that have been
 * collected. The constructor builds the built-in handlers, each of which registers itself through
 * GlobalEventHandler, and keeps strong references to them. Buffered sends are queued and delivered
 * in order when Update runs.
 */
using Fenratro.Resource;
using System;
using System.Collections.Generic;
using UnityEngine;
using Artemis;

namespace Fenratro.Events
{
    public class EventRouter : IEventRouter
    {
        public EffectEventHandler EffectHandler
        {
            get;
            private set;
        }

        public ObjectCreateHandler ObjectHandler
        {
            get;
            private set;
        }

        /// <summary>
        /// Each key is the EventArgs type taken from an IEventListener&lt;&gt; interface. The
        /// values are weak, so registration alone does not keep a listener alive.
        /// </summary>
        private Dictionary<Type, List<WeakReference>> eventListener = new Dictionary<Type, List<WeakReference>>();

        /// <summary>
        /// Scratch list reused by Send to collect dead references; it is cleared after each
        /// pruning.
        /// </summary>
        private List<WeakReference> willRemove = new List<WeakReference>();

        private List<EventArgs> bufferedEvents = new List<EventArgs>();

        /// <summary>
        /// Holds the built-in handlers strongly; otherwise their only references would be the weak
        /// entries above.
        /// </summary>
        private List<IEventListener> listener = new List<IEventListener>();

        public EventRouter(IResourceProvider resource, ICoroutineRunner runner, EntityWorld world)
        {
            listener.Add(new SoundEventHandler(this, resource));
            listener.Add(new TalkEventHandler(this));
            listener.Add(new EquipEvrntHandler(this));
            listener.Add(new NormalEventHandler(this));
            listener.Add(new HintEventHandler(this, Game.UI, Game.Data.Get<Data.StringTableItem>()));
            listener.Add(new InventoryItemEventHandler(this));

            EffectHandler = new EffectEventHandler(this, resource, runner);
            listener.Add(EffectHandler);

            ObjectHandler = new ObjectCreateHandler(this, resource);
            listener.Add(ObjectHandler);

            listener.Add(new ArtemisSystemHanlder(this, world));
        }

        public void AddListener<T>(IEventListener<T> listener) where T : EventArgs
        {
            // Uses the listener's runtime interfaces rather than T, so an object implementing
            // several IEventListener<> types is registered under each one. Duplicates are not
            // checked, so a listener added twice is called twice per event.
            foreach (var type in listener.GetType().GetInterfaces())
            {
                var generics = type;
                if (!generics.IsGenericType || generics.GetGenericTypeDefinition() != typeof(IEventListener<>))
                {
                    continue;
                }

                //泛型內部的型別
                generics = generics.GetGenericArguments()[0];

                var weak = new WeakReference(listener);
                //事件沒有被註冊過
                if (!eventListener.ContainsKey(generics))
                {
                    var subscriber = new List<WeakReference>();
                    eventListener.Add(generics, subscriber);
                    subscriber.Add(weak);
                }
                else
                {
                    eventListener[generics].Add(weak);
                }
            }
        }

        public void RemoveListener<T>(IEventListener<T> listener) where T : EventArgs
        {
            foreach (var type in listener.GetType().GetInterfaces())
            {
                var generics = type;
                if (!generics.IsGenericType || generics.GetGenericTypeDefinition() != typeof(IEventListener<>))
                {
                    continue;
                }

                //泛型內部的型別
                generics = generics.GetGenericArguments()[0];

                if (eventListener.ContainsKey(generics))
                {
                    var subscriber = eventListener[generics];
                    // Matches by reference; if the listener is absent, Find yields null and
                    // nothing is removed.
                    var weak = subscriber.Find((item) => item.Target == listener);
                    subscriber.Remove(weak);
                    if (subscriber.Count == 0)
                    {
                        eventListener.Remove(generics);
                    }
                }
                else
                {
                    // Throws when no listener is registered for the type at all, including after
                    // the last one was already removed.
                    throw new Exception("無此類型的事件存在 !!");
                }
            }
        }

        public void Send<T>(T e) where T : EventArgs
        {
            // Routing uses e.GetType() rather than T, so an event passed as plain EventArgs still
            // reaches the handlers for its concrete type. Listeners registered for a base args
            // type are not called for its subclasses.
            Type type = e.GetType();
            if (eventListener.ContainsKey(type))
            {
                var subscriber = eventListener[type];
                for (int j = 0; j < subscriber.Count; j++)
                {
                    if (subscriber[j].IsAlive)
                    {
                        (subscriber[j].Target as IEventListener).OnEvent(e);
                    }
                    else
                    {
                        // Dead references are removed only after the loop, so indices stay valid
                        // while iterating.
                        willRemove.Add(subscriber[j]);
                    }
                }

                for (int i = 0; i < willRemove.Count; i++)
                {
                    subscriber.Remove(willRemove[i]);
                }

                if (willRemove.Count > 0)
                {
                    willRemove.Clear();

                    // An emptied list drops its key, so the next Send for that type logs the
                    // missing-handler error.
                    if (subscriber.Count == 0)
                    {
                        eventListener.Remove(type);
                    }
                }
            }
            else
            {
                Logger.LogError($"{type.Name} 無此型別的事件處理器 !!");
            }
        }

        public void Send<T>(T e, bool buffered) where T : EventArgs
        {
            if (!buffered)
            {
                Send(e);
                return;
            }
            bufferedEvents.Add(e);
        }

        public void Update()
        {
            // Delivers queued events oldest first. Events buffered during handling are appended
            // and sent within this same call, because the loop runs until the list is empty.
            while (bufferedEvents.Count > 0)
            {
                Send(bufferedEvents[0]);
                bufferedEvents.RemoveAt(0);
            }
        }
    }
}
