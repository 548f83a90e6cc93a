/*
 * Enables or disables an entity system in the shared EntityWorld when an ArtemisSystemArgs event
 * arrives.
 */
using Artemis.System;
using System.Reflection;
using Artemis;

namespace Fenratro.Events
{
    public class ArtemisSystemHanlder : GlobalEventHandler<ArtemisSystemArgs>
    {
        private EntityWorld _world;

        public ArtemisSystemHanlder(EventRouter router, EntityWorld world) : base(router)
        {
            _world = world;
        }

        public override void OnEvent(ArtemisSystemArgs e)
        {
            var enable = e.Enable;
            var methodName = nameof(Run);

            // GetSystem<T> needs a compile-time type, so the private Run is found by reflection,
            // closed over the runtime systemType and invoked with the flag. A type that is not an
            // EntitySystem makes MakeGenericMethod throw.
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo generic = method.MakeGenericMethod(e.systemType);
            generic.Invoke(this, new object[] { enable });
        }

        private void Run<T>(bool enable) where T : EntitySystem
        {
            _world.SystemManager.GetSystem<T>().IsEnabled = enable;
        }
    }
}
