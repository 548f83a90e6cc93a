/*
 * Game action that frees a stuck player by moving them to a teleporter. It picks the closest
 * available teleporter from the player's unlocked list. When that list is missing or empty, it
 * teleports through a temporary item placed at the position of the data entry t01.
 */
using Artemis.Attributes;
using Fenratro.Data;
using Fenratro.Features;
using System.ComponentModel;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// 重設角色位置至最近的已解鎖大地圖輔助
    /// </summary>
    [Description("程式用/角色卡點脫逃")]
    public class EscapeFromStuckAction : GameAction
    {
        public override bool GetValue()
        {
            if (!UnityEngine.Application.isPlaying) return false;

            System.Collections.Generic.List<string> ids = Game.PlayData.AvailableTeleporters;
            if (ids == null || ids.Count <= 0)
            {
                Vector3 pos = Game.Data.Get<Data.TeleporterItem>("t01").Position;
                Data.TeleporterItem t = new Data.TeleporterItem();
                t.Position = pos;
                t.isAvailable = true;
                t.MoveHere();
            }
            else
            {
                Data.TeleporterItem nearestT = null;
                // The start value is the length of (2048, 500, 2048), about 2939 units, so only
                // teleporters closer than that can win. If none qualify, the player is not moved.
                float distance = new Vector3(2048, 500, 2048).magnitude;

                foreach (string id in ids)
                {
                    Data.TeleporterItem t = Game.Data.Get<Data.TeleporterItem>(id);
                    if (t.isAvailable)
                    {
                        float d = Vector3.Distance(Game.PlayerFSM.Player.transform.position, t.Position);
                        if (d < distance)
                        {
                            nearestT = t;
                            distance = d;
                        }
                    }
                }
                if (nearestT != null)
                {
                    nearestT.MoveHere();
                }
            }
            return base.GetValue();
        }
    }
}
