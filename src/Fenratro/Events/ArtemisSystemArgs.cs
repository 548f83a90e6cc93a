/*
 * Carries which entity system type to switch and whether it should end up enabled.
 */
using Artemis.System;
using System;

namespace Fenratro.Events
{
    public class ArtemisSystemArgs : EventArgs
    {
        public bool Enable
        {
            get;
            private set;
        }

        public Type systemType
        {
            get;
            private set;
        }

        public ArtemisSystemArgs(Type SystemType, bool enable)
        {
            this.systemType = SystemType;
            this.Enable = enable;
        }

        /// <summary>
        /// Set&lt;T&gt; limits the type to EntitySystem at compile time, while the constructor
        /// accepts any Type.
        /// </summary>
        public void Set<T>(bool enable) where T : EntitySystem
        {
            this.systemType = typeof(T);
            this.Enable = enable;
        }
    }
}
