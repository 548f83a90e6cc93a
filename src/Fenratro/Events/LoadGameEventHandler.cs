/*
 * Declares an empty event-argument type and a global handler for it whose OnEvent does nothing.
 */
using System;

namespace Fenratro.Events
{
    public class LoadGameEventArgs : EventArgs
    {

    }

    public class LoadGameEventHandler : GlobalEventHandler<LoadGameEventArgs>
    {

        public LoadGameEventHandler(EventRouter router) : base(router)
        {

        }

        public override void OnEvent(LoadGameEventArgs e)
        {
            
        }
    }
}
