/*
 * A tip cell that can show a not-enough label, toggled by ShowNotEnough for reforge materials.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgReforgeMaterialCell : WgTipCell
    {
        [SerializeField]
        private Text notEnoughText;

        public void ShowNotEnough(bool isShow)
        {
            notEnoughText.gameObject.SetActive(isShow);
        }
    }
}
