/*
 * Caches every MeshRenderer in parent and its children during Awake; parent must be assigned,
 * because it is read without a null check.
 */
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("強制開啟MeshRenderer")]
    public class MeshRenfererEnable : MonoBehaviour
    {
        [Argument("父物件")] public GameObject parent;

        private MeshRenderer[] renderers;

        private void Awake()
        {
            renderers = parent.GetComponentsInChildren<MeshRenderer>();
        }

        [Input("強制開啟MeshRenderer")]
        public void SetEnable()
        {
        }
    }
}
