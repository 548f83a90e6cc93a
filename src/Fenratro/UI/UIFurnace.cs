/*
 * Tabbed furnace form. On Awake it runs the base tab setup first, then creates its own string
 * table and assigns a new furnace controller to the inherited controller field.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;
using UnityEngine;

namespace Fenratro.UI
{
    public class UIFurnace : UIBaseTabs
    {
        private StringTableController StringTable;

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
            controller = new FurnaceController();
        }

        public void ShowAsExchange(ExchangeType type)
        {
        }

        public enum ExchangeType
        {
            Stone,
            Wood,
            Furry
        }
    }
}
