/*
 * Map entry for the player, adding a facing direction.
 */
using Artemis.Interface;
using UnityEngine;

namespace Fenratro.Data
{
    public interface IPlayerInfo : IMapInfoBase
    {
        Vector3 Forward { get; }
    }
}
