/*
 * Carries a character, a flag method, an inventory entry and a count for inventory item events.
 */
using Fenratro.Data;
using Fenratro.Flow;
using System;

namespace Fenratro.Events
{
    public class InventoryItemEventArgs : EventArgs
    {
        public Character Character { get; set; }
        public SetFlagAction.Method State { get; set; }
        public InventoryEx ItemEx { get; set; }
        public Int32 Count { get; set; }
    }
}
