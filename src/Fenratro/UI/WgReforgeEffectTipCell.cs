/*
 * A tip cell with a strike line that SetDelete shows for removed effects; if no line is assigned,
 * SetDelete does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgReforgeEffectTipCell : WgTipCell
    {
        [SerializeField]
        private Image deleteLine;

        public void SetDelete(bool isDeleted)
        {
            if (deleteLine == null)
            {
                return;
            }

            deleteLine.gameObject.SetActive(isDeleted);
        }
    }
}
