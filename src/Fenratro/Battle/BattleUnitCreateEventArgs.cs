/*
 * Event data that carries a battle unit's creation info and its model object.
 */
using System;
using UnityEngine;

namespace Fenratro.Battle
{
    public class BattleUnitCreateEventArgs : EventArgs
    {
        public BattleCreateInfo CreateInfo { get; private set; }
        public GameObject Model { get; private set; }
    }
}
