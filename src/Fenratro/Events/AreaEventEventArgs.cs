/*
 * Event data pairing an area item with a flag for entering.
 */
using System;
using Fenratro.Data;

namespace Fenratro.Events
{
    public class AreaEventEventArgs : EventArgs
    {
        public AreaItem Item { get; set; }

        public bool Enter { get; set; }
    }
}
