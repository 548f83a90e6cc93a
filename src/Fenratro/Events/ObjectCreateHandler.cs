/*
 * Queues object-creation requests by priority and serves them one at a time. Each request takes an
 * object from the pool by its Path, awaits the end of the frame, and then hands the object to its
 * Completed callback. When the queue empties, AllObjectCompleted is raised. IsLoading makes sure
 * only one drain loop runs at a time.
 */
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using System;
using UnityEngine;

namespace Fenratro.Events
{
    public class CreateObjectEventArgs : EventArgs
    {
        public enum CreatePriority
        {
            LevelOne,
            LevelTwo,
            LevelThree
        }
        public string Path { get; set; }
        /// <summary>
        /// Requests that do not set a priority use the middle level.
        /// </summary>
        public CreatePriority Priority { get; set; } = CreatePriority.LevelTwo;
        public Action<object> Completed;
    }

    public class ObjectCreateHandler : GlobalEventHandler<CreateObjectEventArgs>
    {
        public event Action AllObjectCompleted;
        private IResourceProvider resource;

        public bool IsLoading { get; private set; }
        private PriorityQueue<CreateObjectEventArgs> queue;

        public ObjectCreateHandler(EventRouter router, IResourceProvider resource) : base(router)
        {
            this.resource = resource;
            queue = new PriorityQueue<CreateObjectEventArgs>();
        }

        public override void OnEvent(CreateObjectEventArgs e)
        {
            //订阅事件 创建物件 任务队列 
            lock (queue)
            {
                // The enum is passed as an int (LevelOne 0, LevelTwo 1, LevelThree 2). Which
                // request is served first depends on PriorityQueue.
                queue.Enqueue(e, (int)e.Priority);
                // A new loop starts only when none is running. A running loop picks up this entry
                // because it re-checks Count on every pass.
                if (queue.Count > 0 && !IsLoading)
                {
                    LoadAsync();
                }
            }


        }

        /// <summary>
        /// As an async void method, it returns to the caller at its first await. The code before
        /// that runs synchronously inside OnEvent's lock.
        /// </summary>
        private async void LoadAsync()
        {
            // IsLoading is set before the first await, so a request arriving while the loop is
            // waiting does not start a second loop.
            IsLoading = true;
            while (queue.Count > 0)
            {

                var eventArgs = queue.Dequeue();
                var gameObject = ObjectPoolManager.Instance.GetObjectFromPool(eventArgs.Path);
                await UnityUtility.WaitForEndOfFrame();
                eventArgs.Completed?.Invoke(gameObject);

            }
            IsLoading = false;
            AllObjectCompleted?.Invoke();

        }
    }
}
