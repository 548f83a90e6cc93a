/*
 * Exposes a serialized list of skill shortcut buttons as a bar that can be counted, indexed and
 * enumerated. An index at or past the end, or an empty or unassigned list, gives null instead of
 * throwing. On destroy, each button's select and deselect listeners are removed.
 */
using Fenratro.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgSkillShortcutBar : UIBlock, IEnumerable<WgSkillShortcut>
    {
        [SerializeField, Header("Controls")]
        private List<WgSkillShortcut> wgSkillShortcut;

        public int Count => wgSkillShortcut.Count;

        public WgSkillShortcut this[int idx]
        {
            get
            {
                if (wgSkillShortcut == null || wgSkillShortcut.Count == 0 || idx >= wgSkillShortcut.Count)
                {
                    return null;
                }
                return wgSkillShortcut[idx];
            }
        }

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void OnDestroy()
        {
            if (wgSkillShortcut == null || wgSkillShortcut.Count == 0) { return; }
            wgSkillShortcut.ForEach(item =>
            {
                item.SelectEvent.RemoveAllListeners();
                item.DeselectEvent.RemoveAllListeners();
            });
        }

        public IEnumerator<WgSkillShortcut> GetEnumerator()
        {
            // Enumerates the serialized list directly, in the order set in the inspector.
            return wgSkillShortcut.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return wgSkillShortcut.GetEnumerator();
        }
    }
}
