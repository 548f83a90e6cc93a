/*
 * Clickable figure for one TalentType, holding the node and edge layers that its tree's widgets
 * are built into.
 */
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTalentPerson : WgButton
    {
        [SerializeField]
        public RectTransform nodeLayer;
        [SerializeField]
        public RectTransform edgeLayer;

        [SerializeField]
        private Text TypeName;

        [SerializeField]
        public TalentType type;
    }
}
