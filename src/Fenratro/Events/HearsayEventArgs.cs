/*
 * Event payload carrying only the hearsay trigger type.
 */
using System;
using Fenratro.Data;

namespace Fenratro.Events
{
    public class HearsayEventArgs : EventArgs
    {
        public HearsayTriggerType Type { get; set; }
    }
}
