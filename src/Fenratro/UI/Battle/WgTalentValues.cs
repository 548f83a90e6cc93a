/*
 * Shows a battle unit's talent values as fill gauges on image buttons and grays a gauge when its
 * paired debuff is fully built up. Awake binds each button to a property by its list position,
 * starting at Critical. UnitChange stores the unit and refreshes the five gauges from Critical
 * onward, along with their click handlers. Selecting a button opens the shared tip for that
 * property, and deselecting any button hides it.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgTalentValues : UIWidget
    {
        [SerializeField]
        private List<WgImageButton> wgTalentValues = null;

        [SerializeField]
        private List<Text> wgTalentTexts = null;

        private EnumArray<BattleProperty, WgImageButton> wgTalentValue;

        [SerializeField]
        private WgTalentValueTip wgTalentValueTip = null;

        private BattleUnit unit;

        #region 已被ban的天賦
        /// <summary>
        /// Maps each ban debuff to the talent it disables. banTalnetByTalent below is its exact
        /// inverse, so GetBan can start from either side.
        /// </summary>
        private readonly Dictionary<BattleProperty, BattleProperty> banTalnetByBan = new Dictionary<BattleProperty, BattleProperty>
        {
            { BattleProperty.Sprained,BattleProperty.Critical},
            { BattleProperty.Confused,BattleProperty.Release},
            { BattleProperty.Cramped,BattleProperty.Combo},
            { BattleProperty.Dazed,BattleProperty.CounterAttack}
        };

        private readonly Dictionary<BattleProperty, BattleProperty> banTalnetByTalent = new Dictionary<BattleProperty, BattleProperty>
        {
            { BattleProperty.Critical,BattleProperty.Sprained},
            { BattleProperty.Release,BattleProperty.Confused},
            { BattleProperty.Combo,BattleProperty.Cramped},
            { BattleProperty.CounterAttack,BattleProperty.Dazed}
        };
        #endregion

        protected override void Awake()
        {
            base.Awake();
            wgTalentValue = new EnumArray<BattleProperty, WgImageButton>();
            // Button i is bound to Critical + i, and label i gets the string keyed by that
            // property's integer value. When the label list has data, it needs at least as many
            // entries as there are buttons.
            for (int i = 0; i < wgTalentValues.Count; i++)
            {
                wgTalentValue.Add(BattleProperty.Critical + i, wgTalentValues[i]);
                if(wgTalentTexts.HasData())
                {
                    wgTalentTexts[i].text = Game.Data.GetString("CharacterProperty" + (int)(BattleProperty.Critical + i));
                }
                if (wgTalentValueTip) wgTalentValues[i].DeselectEvent.AddListener(wgTalentValueTip.Hide);
            }
        }

        public void HideTip()
        {
            if (wgTalentValueTip) wgTalentValueTip.Hide();
        }


        public void UnitChange(BattleUnit _unit)
        {
            unit = _unit;
            // Values are scaled into 0..1 for the fill. For example, with MaxTalentProp 50, a
            // value of 20 fills 0.4.
            float per = 1f / _unit.MaxTalentProp;
            for (BattleProperty i = BattleProperty.Critical; i < BattleProperty.Critical + 5; i++)
            {
                UpdateTalentEvent(i, _unit);
                UpdateTalentValue(i, unit[i] * per);
            }
        }

        public void UpdateTalentEvent(BattleProperty p, BattleUnit unit)
        {
            if (!wgTalentValueTip) return;
            var button = wgTalentValue[p];
            // Clearing the listeners first keeps one handler per button across unit changes. The
            // lambda captures this call's property and unit.
            button.SelectEvent.RemoveAllListeners();
            button.SelectEvent.AddListener(()=> 
            {
                wgTalentValueTip.ShowTip(button.GetComponent<RectTransform>(), p, unit);
            });
        }

        public void UpdateTalentValue(BattleProperty talent, float value)
        {
            BattleProperty property;
            var isDeBuffer = GetBan(talent, out property);

            wgTalentValue[property].GetImage().color = isDeBuffer ? Color.gray : Color.white;
            wgTalentValue[property].GetImage()?.DOFillAmount(value, 0.2f);
        }

        private bool GetBan(BattleProperty p, out BattleProperty prop)
        {
            bool isDeBuffer = false;
            prop = p;
            // For a ban key, the gauge shown is its talent and the check runs on the ban itself.
            // For a talent key, the check runs on its paired ban: Critical turns gray when
            // Sprained reaches Accumulate.All. Any other property maps to itself and stays white,
            // and nothing is gray while no unit is set.
            if (banTalnetByBan.ContainsKey(p))
            {
                prop = banTalnetByBan[p];
                isDeBuffer = unit!=null? unit.GetDebufferAccumulate(p) == Accumulate.All:false;
            }
            else if (banTalnetByTalent.ContainsKey(p))
            {
                prop = p;
                isDeBuffer = unit != null?unit.GetDebufferAccumulate(banTalnetByTalent[p]) == Accumulate.All:false;
            }
            return isDeBuffer;
        }
    }
}
