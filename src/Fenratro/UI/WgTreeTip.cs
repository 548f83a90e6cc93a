/*
 * Tooltip for a talent node, built from the WgTipCell rows found under it. ShowTip hides every row
 * and fills row 0 with the name. For an unlearned node it fills row 1 with the needed points and
 * rows from 2 upward with learning conditions. Row 5 holds the description. UpdatePos shows the
 * tip at a target and starts a coroutine that re-enables the vertical layout and raises the tip if
 * its bottom falls below zero. Hide stops that coroutine.
 */
using Fenratro.Data;
using Fenratro.Data.Graph;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgTreeTip : WgTip
    {
        [SerializeField]
        private Sprite warning = null;

        private Color defaultColor = new Color(202, 168, 63);

        private Coroutine coroutine;

        private const string TalentTip = "TalentTip";

        protected override void Awake()
        {
            base.Awake();
            // Child cells are appended to the base class's cells list, so row indexes follow
            // hierarchy order.
            var list = GetComponentsInChildren<WgTipCell>().ToList();
            foreach (var temp in list)
            {
                cells.Add(temp);
            }
        }

        public override void Hide()
        {
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = null;
            base.Hide();
        }

        public void ShowTip(RectTransform targetPos, TalentNode node, int talentPoint, int clickedNodesCount)
        {
            // The layout is switched off while rows change; UpdateLayout turns it back on a frame
            // later.
            GetComponent<VerticalLayoutGroup>().enabled = false;

            for (var i = 0; i < cells.Count; i++)
            {
                SetCellActive(i, false);
            }

            var name = node?.Item?.Name;
            SetCellData(0, null, name, string.Empty);
            SetCellActive(0, true);

            if (node.CurrentState != eSkillNodeType.Clicked)
            {
                //需要感悟點
                var point = node.NeedPoints;
                // Example: 3 points needed with 2 available shows the warning sprite in red; 2
                // needed with 2 available shows no sprite, in defaultColor.
                var sprite = point > talentPoint ? warning : null;
                var color = point > talentPoint ? Color.red : defaultColor;
                var desc = StringTable("TalentTipNeedPoint");
                SetCellData(1, sprite, desc, point.ToString());
                SetColor(1, color);
                SetCellActive(1, false);

                if (node.Item.LearningCondition != null)
                {
                    var index = 2;
                    var str = string.Empty;
                    foreach (var condition in node.Item.LearningCondition)
                    {
                        var pCondition = string.Empty;
                        var tCondition = string.Empty;
                        Sprite conditionSprite = null;
                        Color pColor = Color.red;
                        string desc2 = string.Empty;

                        if (condition.Type == ConditionType.Property)
                        {
                            // Property names come from the string table key CharacterProperty
                            // followed by the enum's number.
                            pCondition = condition == null ? string.Empty : StringTable($"CharacterProperty{(int)condition.Property}");
                            conditionSprite = condition.IsOK ? null : warning;
                            pColor = condition.IsOK ? defaultColor : Color.red;
                            desc2 = StringTable("TalentTipPCondition");
                            SetCellData(index, conditionSprite, desc2, pCondition);
                            SetColor(index, pColor);
                            SetCellActive(index, true);
                        }
                        else if (condition.Type == ConditionType.Talent)
                        {
                            // Talent conditions are skipped for a start node, and continue also
                            // skips index++, so the next condition reuses this row.
                            if (node.IsStart)
                            {
                                continue;
                            }
                            // A talent missing from the data, or one without a name, shows an
                            // empty string.
                            tCondition = condition == null ? string.Empty : Game.Data.Get<TalentItem>(condition.Value2)?.Name ?? string.Empty;
                            conditionSprite = condition.IsOK ? null : warning;
                            pColor = condition.IsOK ? defaultColor : Color.red;
                            desc2 = StringTable("TalentTipTCondition");
                            SetCellData(index, conditionSprite, desc2, tCondition);
                            SetColor(index, pColor);
                            SetCellActive(index, true);
                        }

                        index++;
                    }
                }
            }

            var buffer = node?.Item?.Desc ?? string.Empty;
            var bufferDesc = StringTable("TalentTipBuffer");
            // Row 5 is written last and is always shown.
            SetCellData(5, null, bufferDesc, buffer);
            SetCellActive(5, true);

            UpdatePos(targetPos);
        }

        public void UpdatePos(RectTransform targetPos)
        {
            target = targetPos;
            Show();
            // Each call starts a new layout coroutine, and only the newest is kept in coroutine
            // for Hide to stop.
            coroutine = StartCoroutine(UpdateLayout());
        }

        private IEnumerator UpdateLayout()
        {
            // The waits let the layout group run for a frame before the rect height is read.
            yield return new WaitForEndOfFrame();
            GetComponent<VerticalLayoutGroup>().enabled = true;
            yield return new WaitForEndOfFrame();

            var yy = transform.position.y - GetComponent<RectTransform>().rect.height;

            // Example: y 100 with height 250 gives -150, so the tip moves up 150 to y 250. A
            // non-positive result leaves it in place. Z is set to 0 when the tip moves.
            var rect = 0 - yy;
            if (rect > 0)
            {
                transform.position = new Vector3(transform.position.x, transform.position.y + rect, 0);
            }
        }

        public void SetCellData(int idx, Sprite sprite, string name, string desc)
        {
            // Indexes beyond the row count are ignored, here and in SetColor and SetCellActive.
            if (cells.Count <= idx)
            {
                return;
            }
            cells[idx].Image = sprite;
            cells[idx].Text_1 = name;
            cells[idx].Text_2 = desc;
        }

        public void SetColor(int idx, Color color)
        {
            if (cells.Count <= idx)
            {
                return;
            }
            cells[idx].Color_1 = cells[idx].Color_2 = color;
        }

        public void SetCellActive(int idx, bool active)
        {
            if (cells.Count <= idx)
            {
                return;
            }
            cells[idx].gameObject.SetActive(active);
        }
    }
}
