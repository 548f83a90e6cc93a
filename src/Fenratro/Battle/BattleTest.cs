/*
 * A MonoBehaviour test harness that previews a move target for the current unit and draws debug
 * gizmos. While type is Move, Update raycasts from the mouse onto the "Walkable" layer and places
 * the indicator there. A left click over walkable ground sets type back to None. OnDrawGizmos
 * draws each unit's Radius and the current unit's move range.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Battle
{
    public class BattleTest : MonoBehaviour
    {
        public enum ActionType
        {
            None = 0,
            Attack,
            Move,
        }

        [SerializeField]
        private LayerMask mask;
        [SerializeField]
        private GameObject indicator;
        [SerializeField]
        private float raycastDistance = 20;

        private List<BattleUnit> unit;
        private BattleUnit current;
        private ActionType type;

        private void Awake()
        {
            unit = new List<BattleUnit>();

            for (int i = 0; i < unit.Count; i++)
            {
                var go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                go.name = $"Unit {i}";
                go.transform.position = Vector3.right * i * 1.5f;
                unit[i].Object = go;
            }
        }

        private void Start()
        {

        }

        private void FixedUpdate()
        {

        }

        private void Update()
        {
            switch (type)
            {
                case ActionType.Move:
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition),
                        out var hit, raycastDistance, LayerMask.GetMask("Walkable")))
                    {
                        if (!indicator.activeInHierarchy)
                        {
                            indicator.SetActive(true);
                        }

                        // The offset from the unit to the hit point is capped at MoveRangePerAP,
                        // which keeps the indicator within one AP's move. A hit 5 units away with
                        // a range of 2 places it 2 units along the same direction. The offset
                        // includes any height difference.
                        var v3 = hit.point - current.Object.transform.position;
                        v3 = Vector3.ClampMagnitude(v3, current.MoveRangePerAP);
                        indicator.transform.position = current.Object.transform.position + v3;

                        if (Input.GetMouseButtonDown(0))
                        {
                            type = ActionType.None;
                        }
                    }
                    else
                    {
                        // When the ray misses walkable ground, the indicator is hidden and clicks
                        // are ignored.
                        if (indicator.activeInHierarchy)
                        {
                            indicator.SetActive(false);
                        }
                    }
                    break;
            }
        }

        //For Gizmos
        private void OnDrawGizmos()
        {
            // OnDrawGizmos can run in the editor before Awake has created the list, so a null list
            // means there is nothing to draw.
            if (unit == null)
                return;

            foreach (var item in unit)
            {
                Gizmos.DrawWireSphere(item.Object.transform.position, item.Radius);
            }

            if (current != null)
            {
                Gizmos.DrawWireSphere(current.Object.transform.position, current.MoveRangePerAP);
            }
        }
    }
}
