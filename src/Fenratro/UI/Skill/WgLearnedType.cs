/*
 * Learned-skill list of one cell type, with a title and a skill tip. ChangeCharacter treats the
 * controller as a WglearnedTypeController and passes it the character and type. The tip is always
 * shown in the Clicked state.
 */
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Data;

namespace Fenratro.UI.Skill
{
	public class WgLearnedType : WgLearnedSkill
    {
        [SerializeField]
        private Text titleText;
        [SerializeField]
		private WgSkillTreeTip wgTip;

        public void SetTitle(string title)
        {
            titleText.text = title;
        }

        public void ChangeCharacter(Character data,WgLearnedSkillController.CellType type)
        {
            (controller as WglearnedTypeController).ChangeCharacter (data, type);
        }

        public void ShowSkillTip(RectTransform transform, SkillNodeItem node)
        {
            wgTip.ShowTip (null, node, Fenratro.Data.Graph.eSkillNodeType.Clicked, 0);
        }

        public void HideSkillTip()
        {
            wgTip.Hide ();
        }

    }
}
