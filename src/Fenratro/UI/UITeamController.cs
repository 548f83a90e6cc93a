/*
 * Exposes a comparison callback that takes a RectTransform and two InventoryEx values, alongside a
 * ShowCompare entry point.
 */
using Artemis;
using Fenratro.Data;
using System;
using UnityEngine;

namespace Fenratro.UI
{
    public class UITeamController
    {

        public Action<RectTransform, InventoryEx, InventoryEx> UdpateCompare;

        public void ShowCompare(RectTransform transform, InventoryEx itemEx)
        {

        }
    }
}
