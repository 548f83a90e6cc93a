/*
 * Fills a fixed, index-ordered set of tip rows that describe an inventory item, then shows the tip
 * at a target. SetCell writes to cells[idx] and advances idx. Rows 0–7 hold the name, level and
 * base stats, rows 8–12 hold effects, and row 13 holds a usage warning. DisableBaseCell,
 * DisableEffectCell and DisableWarning blank a section's unused rows and move idx to the next
 * section, so each must run after its section is filled. EquipInventoryItem, NormalInventoryItem
 * and SkillTreeItem take separate branches, and the effect block and partition line appear only
 * when a branch sets isHide to false.
 */
namespace Fenratro.UI
{
    using System.Collections;
    using System.Linq;
    using Fenratro.Data;
    using Fenratro.Flow;
    using Fenratro.Utility;
    using UnityEngine;
    using UnityEngine.UI;

    public class WgInventoryTip : WgTip
    {
        [SerializeField]
        private GameObject effectBlock;
        [SerializeField]
        private GameObject partitionLine;
        [SerializeField]
        private Sprite warnimgImage;
        [SerializeField]
        private Text effectTitle;
        #region Method

        protected override void Awake()
        {
            base.Awake();
            // The tip starts hidden until ShowTip is called.
            Hide();
        }

        public override void Hide()
        {
            // Stops any layout coroutine that is still tracked before hiding.
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
            coroutine = null;
            base.Hide();
        }

        Coroutine coroutine;
        /// <summary>
        /// Index of the next row that SetCell will write; ShowTip resets it to 0.
        /// </summary>
        int idx = 0;
        public void ShowTip(RectTransform targetTransform, InventoryEx itemEx)
        {
            // A null item hides the tip's GameObject directly rather than going through Hide.
            if (itemEx == null)
            {
                gameObject.SetActive(false);
                return;
            }

            idx = 0;
            var isHide = true;
            var item = itemEx.Item;
            var strQuality = itemEx.QualityTitle == string.Empty ? string.Empty : itemEx.QualityTitle;
            // SetColor tints the row at the current idx, so it must come before the SetCell that
            // advances past that row.
            SetColor(itemEx.LevelColor, Color.white);
            //設置道具名稱和道具描述
            SetCell(null, $"{strQuality}{item.Name}", item.Description);

            //設置道具稀有等級
            SetColor(itemEx.LevelColor, Color.white);
            SetCell(null, StringTable($"InventoryLevel{(int)itemEx.Level}"), string.Empty);
            //設置道具裝備效果
            if (item is EquipInventoryItem)
            {
                var equipItem = item as EquipInventoryItem;
                if (itemEx.Hurt.HasData())
                {
                    var isEx = false;
                    var offsetCout = 1;
                    foreach (var hurt in itemEx.Hurt)
                    {
                        if (hurt.Value != 0)
                        {
                            // Hurt types in the enum range 極應力属性 to 真實被穿透, inclusive, are not
                            // listed.
                            if (hurt.Key >= HurtType.極應力属性 && hurt.Key <= HurtType.真實被穿透)
                            {
                                continue;
                            }
                            var hurtRelust = itemEx.GetHurt(hurt.Key);
                            var strMin = hurtRelust.Min;
                            var strMax = hurtRelust.Max;
                            SetCell(null, StringTable($"Hurt{(int)hurt.Key}"), $"{strMin}-{strMax}");
                            offsetCout += 1;
                            isEx = true;
                        }
                    }
                    // offsetCout counts the written entries plus one. A group with a single entry
                    // (offsetCout 2) gets a blank row so it still spans two rows: for example, one
                    // hurt at row 2, a blank at row 3, and properties starting at row 4.
                    if (offsetCout < 3 && isEx)
                    {
                        SetCell(null, string.Empty, string.Empty);
                    }
                }
                if (equipItem.Property != null)
                {
                    var isEx = false;
                    var offsetCout = 1;
                    foreach (var property in equipItem.Property)
                    {
                        if (property.Value != 0)
                        {
                            // Formats the sign explicitly, so 5 becomes "+5" and -3 becomes "-3".
                            var strValue = property.Value > 0 ? $"+{property.Value}" : $"-{Mathf.Abs(property.Value)}";
                            SetCell(null, StringTable($"CharacterProperty{(int)property.Key}"), strValue);
                            offsetCout += 1;
                            isEx = true;
                        }
                    }

                    if (offsetCout < 3 && isEx)
                    {
                        SetCell(null, string.Empty, string.Empty);
                    }
                }

                SetCell(null, StringTable("Weight"), itemEx.Weight.ToString());
                SetCell(null, StringTable("Durability"), $"{itemEx.Durability}/{itemEx.MaxDurability}");
                SetCell(null, StringTable("UIQuenchHoleCountTitle"), itemEx.QuenchHoleCount.ToString());
                // Equipment always shows the effect block, because the weight, durability and hole
                // rows are always written.
                isHide = false;
                //關閉道具Buffer效果
                DisableBaseCell();
                // DisableBaseCell has just moved idx to 8, so effect rows start there however many
                // stat rows were used.
                if (itemEx.EffectId.HasData())
                {
                    foreach (var effect in itemEx.EffectId)
                    {
                        // Empty IDs and the literal "0" are skipped. An ID with no BufferItem is
                        // logged and skipped, so it takes no row.
                        if (!effect.IsNullOrEmpty() && !effect.Equals("0"))
                        {
                            var bufferItem = Game.Data.Get<BufferItem>(effect);
                            if (bufferItem == null)
                            {
                                Logger.LogError($"找不到 ID = {effect} 的 Buffer");
                            }
                            else
                            {
                                SetCell(null, bufferItem.Name, bufferItem.Desc);
                                isHide = false;
                            }


                        }
                    }
                }
                // Quench effects follow the buffer rows in the same 8–12 range.
                if (itemEx.QuenchEffect.Count > 0)
                {
                    foreach (var effect in itemEx.QuenchEffect)
                    {
                        if (!effect.IsNullOrEmpty() && !effect.Equals("0"))
                        {
                            var bufferItem = Game.Data.Get<BufferItem>(effect);
                            if (bufferItem == null)
                            {

                                Logger.LogError($"找不到 ID = {effect} 的 Buffer");
                            }
                            else
                            {
                                SetCell(null, bufferItem.Name, bufferItem.Desc);
                                isHide = false;
                            }
                        }
                    }
                }
                //關閉道具基礎效果
                DisableEffectCell();
                // Nothing has been written at row 13 at this point, so this blanks the warning
                // row.
                DisableWarning();
            }
            else if (item is NormalInventoryItem)
            {
                var normalItem = item as NormalInventoryItem;

                if (normalItem.Property != null)
                {
                    int offsetCout = 1;
                    foreach (var property in normalItem.Property)
                    {
                        if (property.Value != 0)
                        {
                            SetCell(null, StringTable($"CharacterProperty{(int)property.Key}"), property.Value.ToString());
                            offsetCout += 1;
                        }
                    }
                    // Unlike the equipment groups, the blank row is added even when no property is
                    // non-zero, because offsetCout stays at 1.
                    if (offsetCout < 3)
                    {
                        SetCell(null, string.Empty, string.Empty);
                    }
                    isHide = false;
                }


                if (normalItem.Type == InventoryType.Smear_HardPosion ||
             normalItem.Type == InventoryType.Grass_HardPosion ||
             normalItem.Type == InventoryType.Smear_Poison ||
             normalItem.Type == InventoryType.MixedDrug ||
             normalItem.Type == InventoryType.Grass_Poison)
                {

                    SetCell(null, StringTable("Hardness"), normalItem.Hardness.ToString());
                    SetCell(null, StringTable("Weight"), normalItem.Weight.ToString());
                    SetCell(null, StringTable("Durability"), normalItem.Durability.ToString());
                    isHide = false;
                }

                //關閉道具Buffer效果
                DisableBaseCell();
                if (itemEx.EffectId.HasData())
                {
                    foreach (var effect in itemEx.EffectId)
                    {
                        if (!effect.IsNullOrEmpty() && !effect.Equals("0"))
                        {
                            var bufferItem = Game.Data.Get<BufferItem>(effect);
                            if (bufferItem == null)
                            {
                                Logger.LogError($"找不到 ID = {effect} 的 Buffer");
                            }
                            else
                            {
                                SetCell(null, bufferItem.Name, bufferItem.Desc);
                                isHide = false;
                            }


                        }
                    }
                }
                if (normalItem.normalBuffer != null)
                {
                    // The description's first placeholder receives the magnitude of the first
                    // non-zero buffer property, and the duration text follows after a full-width
                    // comma.
                    string keepTimeText = string.Format(StringTable("UITeamDuration"), normalItem.normalBuffer.TotalTime);
                    var value=normalItem.normalBuffer.Property.Where(buff => buff.Value != 0).FirstOrDefault().Value;
                    var buffDescription = string.Format(normalItem.normalBuffer.Description, Mathf.Abs(value)) +"，"+ keepTimeText;
                    SetCell(null, normalItem.Name, buffDescription);
                    isHide = false;
                }
                //關閉道具基礎效果
                DisableEffectCell();
                

                // Warnings are written after DisableEffectCell, so they land at row 13 and advance
                // idx to 14, which makes DisableWarning leave them in place.
                if (normalItem.UseTIme == InventoryUseTime.Battle || normalItem.UseTIme == InventoryUseTime.None)
                {
                    // Text_1 is a single space because an empty Text_1 hides the whole tip cell.
                    SetCell(warnimgImage, " ", StringTable($"InventoryTip{(int)normalItem.UseTIme}"));
                    isHide = false;
                }
                else if (normalItem.Type == InventoryType.Smear_Poison || normalItem.Type == InventoryType.Grass_Poison)
                {
                    SetCell(warnimgImage, " ", StringTable($"InventoryTip"));
                    isHide = false;
                }
                DisableWarning();
            }
            else
            {
                // Any item that is neither an EquipInventoryItem nor a NormalInventoryItem is
                // handled as a SkillTreeItem.
                var skillItem = item as SkillTreeItem;
                DisableBaseCell();
                DisableEffectCell();
                if (skillItem.CharacterOnlyList.HasData())
                {
                    var keyString = StringTable("InventoryTip99");
                    // Builds the prefix followed by each distinct character name and a "、"
                    // separator; a name already contained in the string is skipped.
                    foreach (var item1 in skillItem.CharacterOnlyList)
                    {
                        var strName = string.Empty;
                        // The player tag, compared case-insensitively, stands for the player's
                        // surname plus name; other entries are looked up as character entities.
                        if (item1.Equals(GameConfig.PlayerTag, System.StringComparison.OrdinalIgnoreCase))
                        {
                            strName = Game.PlayData.Player.SurName + Game.PlayData.Player.Name;
                        }
                        else
                        {
                            var characterData = Game.EntityManager.GetComponent<CharacterData>(item1);
                            strName = characterData?.Name;
                        }
                        if (!keyString.Contains(strName))
                        {
                            keyString += strName + "、";
                        }
                    }
                    // Drops the trailing separator, so prefix + "A、B、" becomes prefix + "A、B".
                    keyString = keyString.Substring(0, keyString.Length - 1);
                    SetCell(warnimgImage, " ", keyString);
                    isHide = false;
                }
                DisableWarning();

            }

            // When isHide is false, some branch wrote details, and both the divider and the effect
            // block are shown.
            partitionLine.SetActive(!isHide);
            effectBlock.SetActive(!isHide);
            this.target = targetTransform;
            this.Show();
        }

        private IEnumerator UpdateLayout()
        {
            yield return new WaitForEndOfFrame();
            //強制刷新佈局
            this.GetComponent<VerticalLayoutGroup>().enabled = true;

            //等待此幀結束,否則GetComponent會取到錯誤的Height
            yield return new WaitForEndOfFrame();
            //Tip的底部Y座標
            var bottonY = transform.position.y - this.GetComponent<RectTransform>().rect.height;
            var value = 0 - bottonY;
            if (value > 0)
            {
                this.transform.position = new Vector3(this.transform.position.x, this.transform.position.y + value, 0);
            }
        }

        private void SetColor(Color color1, Color color2)
        {
            // A color set past the last cell is ignored rather than throwing.
            if (cells.Count <= idx)
            {
                return;
            }
            cells[idx].Color_1 = color1;
            cells[idx].Color_2 = color2;
        }

        private void SetCell(Sprite sprite, string str1, string str2)
        {
            // Past the last cell the write is dropped and idx does not advance.
            if (cells.Count <= idx)
            {
                return;
            }
            cells[idx].Image = sprite;
            cells[idx].Text_1 = str1;
            cells[idx].Text_2 = str2;

            // Reaching rows 2, 4 and 6 turns on the first, second and third child of effectBlock,
            // so each child appears only once that many rows have been written.
            if (idx == 2)
            {
                effectBlock.transform.GetChild(0).gameObject.SetActive(true);
            }
            if (idx == 4)
            {
                effectBlock.transform.GetChild(1).gameObject.SetActive(true);
            }
            if (idx == 6)
            {
                effectBlock.transform.GetChild(2).gameObject.SetActive(true);
            }
            idx += 1;
        }

        private void DisableBaseCell()
        {
            // Blanks rows from idx up to 7. At rows 2, 4 and 6, each SetCell first turns on the
            // matching effectBlock child, and the checks below switch it off again, so children
            // for rows that were never filled stay hidden. For example, with idx at 3, only the
            // children for rows 4 and 6 are turned off.
            for (int i = idx; i < 8; i++)
            {
                SetCell(null, $"", $"");
                if (i == 2)
                {
                    effectBlock.transform.GetChild(0).gameObject.SetActive(false);
                }
                if (i == 4)
                {
                    effectBlock.transform.GetChild(1).gameObject.SetActive(false);
                }
                if (i == 6)
                {
                    effectBlock.transform.GetChild(2).gameObject.SetActive(false);
                }
            }
            // idx is forced to 8 even if the stat section wrote more rows, so effect rows always
            // start at row 8.
            idx = 8;
        }

        private void DisableEffectCell()
        {
            effectTitle.text = StringTable($"BaseEffect");
            // The effect title shows only when at least one effect row was written, that is, when
            // idx is past 8.
            effectTitle.gameObject.SetActive(idx > 8);
            for (int i = idx; i < 13; i++)
            {
                SetCell(null, $"", $"");
            }
            idx = 13;
        }

        private void DisableWarning()
        {
            // If a warning already occupies row 13, idx is 14 and the warning is kept.
            if (idx > 13)
            {
                return;
            }
            SetCell(null, $"", $"");
        }


        #endregion
    }
}
