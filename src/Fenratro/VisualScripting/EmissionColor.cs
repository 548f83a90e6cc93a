/*
 * Sets the _EmissionColor of a group of MeshRenderer materials from a single grayscale value.
 * Awake gathers the renderers and caches each one's material, and ChangeEmissionColor writes the
 * same color to every cached material.
 */
using UnityEngine;

namespace Fenratro.VisualScripting
{
    [NodeAttribute("自發光")]
    public class EmissionColor : MonoBehaviour
    {
        [Argument("父物件")] public GameObject parent;
        [Argument("要變化的物件")] public MeshRenderer[] targets;

        private Material[] materials;

        private void Awake()
        {
            if (parent != null)
            {
                // When parent is set, it replaces any assigned targets; GetComponentsInChildren
                // also includes parent itself.
                targets = parent.GetComponentsInChildren<MeshRenderer>();
            }

            materials = new Material[targets.Length];
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] == null || targets[i].material == null)
                    continue;
                materials[i] = targets[i].material;
            }
        }

        [Input("改變自發光顏色")]
        public void ChangeEmissionColor(float vlaue)
        {
            // Color.Lerp clamps the value to 0..1, so 0 gives black, 0.5 mid gray and 1 white.
            Color color = Color.Lerp(Color.black, Color.white, vlaue);

            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i] == null)
                    continue;
                materials[i].SetColor("_EmissionColor", color);
            }
        }
    }
}
