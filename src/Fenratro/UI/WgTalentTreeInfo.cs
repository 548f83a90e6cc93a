/*
 * Rebuilds one text from a list. SetContent clears it and appends each entry plus a newline, so A
 * and B give "A", newline, "B", newline, and a null list leaves it empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTalentTreeInfo : UIWidget
    {
        [SerializeField]
        private Text content;

        public void SetContent(List<string> contentList)
        {
            ClearContenr();
            if (contentList != null)
            {
                foreach (var str in contentList)
                {
                    content.text += str + "\n";
                }
            }
        }

        private void ClearContenr()
        {
            content.text = string.Empty;
        }
    }
}
