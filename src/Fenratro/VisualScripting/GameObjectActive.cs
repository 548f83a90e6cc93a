/*
 * Switches the target objects to the isActive state. When a target whose name contains room_in is
 * turned on, it places the visible NPCs back on the terrain one physics step later. Awake turns
 * every target on when GameConfig.AutoCloseRoomInObject is off, and SetActive changes the targets
 * only when that setting is on. NpcRepositioning waits for WaitForFixedUpdate. It then walks the
 * NpcVisible culling query and skips entries that lack an owner, NPC component, position component
 * or NPC object.
 */
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    using Fenratro.Utility;
    using System.Collections;
    using UnityEngine;

    [NodeAttribute("開關物件")]
    public class GameObjectActive : MonoBehaviour
    {
        [Argument("目標物件")] public GameObject[] targets;

        [Argument("開關")] public bool isActive;

        private bool isRoomIn;

        private void Awake()
        {
            if (!GameConfig.AutoCloseRoomInObject)
            {
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] != null)
                        targets[i].SetActive(true);
                }
            }
        }

        [Input("開關物件")]
        public void SetActive()
        {
            if (GameConfig.AutoCloseRoomInObject)
            {
                if (targets == null)
                    return;

                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i]?.SetActive(isActive);
                    // The name is trimmed and lowercased before the check, so " Room_In_A "
                    // matches.
                    if (isActive && targets[i] != null && targets[i].name.Trim().ToLower().Contains("room_in"))
                    {
                        isRoomIn = true;
                    }
                }
            }

            if (isRoomIn)
            {
                StartCoroutine(NpcRepositioning());
            }
        }

        private IEnumerator NpcRepositioning()
        {
            yield return new WaitForFixedUpdate();
            foreach (var culling in Game.Culler.Query(CullingLevel.NpcVisible))
            {
                if (culling.Owner == null)
                    continue;
                var npcObjectComponent = culling.Owner.GetComponent<NpcObjectComponent>();
                if (npcObjectComponent == null)
                    continue;

                var positionComponent = culling.Owner.GetComponent<PositionComponent>();
                if (positionComponent == null)
                    continue;

                if (npcObjectComponent.Object == null)
                    continue;

                npcObjectComponent.Object.SetOnTerrain(positionComponent.Position);
            }

            // The flag is cleared only here, so a SetActive call before this point starts another
            // coroutine.
            isRoomIn = false;
        }
    }
}
