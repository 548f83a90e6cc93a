/*
 * Drives one unit's battle portrait button: its health bar, party color, portrait, attack-target
 * highlight, acting state and buff strip. Assigning Unit unhooks the previous unit and subscribes
 * to the new unit's property, select and deselect events. OnAction and ExitAction bracket the
 * unit's turn; they move the content and hook the buff strip to the unit's buffer and status
 * changes only while the unit acts. RemoveEvent undoes these hookups and runs on reassignment and
 * on destroy.
 */
using DG.Tweening;
using Fenratro.Battle;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgUnit : WgButton
    {
        [SerializeField]
        private RectTransform content = null;

        [SerializeField]
        private WgProgressBar barHealth = null;

        [SerializeField]
        private Image imagePortrait = null;

        [SerializeField]
        private Image imageAttackSelect = null;

        

        [SerializeField]
        private Image imageOnAction = null;

        public WgBuffers wgBuffers = null;

        [SerializeField]
        private Image imageEndangered = null;

        private BattleUnit _unit;

        [SerializeField]
        private List<Sprite> spriteList = null;

        protected override void Awake()
        {
            // The buff strip receives its sprites and the game data here, before any unit is
            // assigned.
            base.Awake();
            if (wgBuffers)
            {
                wgBuffers.spriteList = spriteList;
                wgBuffers.Data = Game.Data;
            }
        }

        public BattleUnit Unit
        {
            get => _unit;
            set
            {
                RemoveEvent();
                _unit = value;
                if (_unit == null) return;

                // The bar jumps to the current HP fraction without tweening; for example, 30 of
                // 120 HP gives 0.25. A party outside these four cases keeps the bar's existing
                // color.
                barHealth.value = (float)_unit.HP / _unit.MaxHP;

                switch (_unit.UnitParty)
                {
                    case Party.Player: barHealth.color = UIBattle.PlayerColor; break;
                    case Party.Enemy: barHealth.color = UIBattle.EnemyColor; break;
                    case Party.Companion: barHealth.color = UIBattle.AllyColor; break;
                    case Party.Third: barHealth.color = UIBattle.ThirdPartyColor; break;
                    default: break;
                }

                if (_unit.Portrait) imagePortrait.sprite = _unit.Portrait;

                // Selecting the button focuses the unit a frame later, and deselecting it forwards
                // to the unit's own leave handler.
                SelectEvent.AddListener(OnfocusAsyc);
                DeselectEvent.AddListener(_unit.OnSelecterLeave);

                _unit.PropertyChanged += OnPropertyChanged;
                _unit.OnSelectEvent += OnAttackSelectObject;
                _unit.OnDeselectEvent += OnAttackDeselectObject;
            }
        }

        private async void OnfocusAsyc()
        {
            // Waiting until the end of the frame lets the selection finish first. The unit is
            // checked again afterward because it may have been cleared during the wait.
            await AsyncTools.WaitForEndOfFrame();
            if (_unit != null)
            {
                _unit.OnFocus();
            }
        }


        void RemoveEvent()
        {
            if (_unit != null)
            {
                _unit.PropertyChanged -= OnPropertyChanged;
                _unit.OnSelectEvent -= OnAttackSelectObject;
                _unit.OnDeselectEvent -= OnAttackDeselectObject;

                if (wgBuffers)
                {
                    // Buffer handlers are also dropped here, so swapping units mid-action leaves
                    // none attached to the old unit.
                    _unit.PropertyChanged -= OnYichangChanged;
                    _unit.Buffer.ItemAdded -= wgBuffers.CreateWgBuffer;
                    _unit.Buffer.ItemRemove -= wgBuffers.RemoveListItemById;
                    SelectEvent.RemoveListener(OnfocusAsyc);
                    DeselectEvent.RemoveListener(_unit.OnSelecterLeave);
                }

            }
        }

        protected override void OnDestroy()
        {
            RemoveEvent();
        }

        void OnAttackSelectObject()
        {
            if (!imageAttackSelect.gameObject.activeSelf)
                imageAttackSelect.gameObject.SetActive(true);
        }

        void OnAttackDeselectObject()
        {
            if (imageAttackSelect.gameObject.activeSelf)
                imageAttackSelect.gameObject.SetActive(false);

        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string temp = e.PropertyName;
            switch (temp)
            {
                case "HP":
                case "MaxHP":
                    // Tweens from the bar's current value to the new HP fraction over 0.2 seconds.
                    // A change to either HP or MaxHP recomputes the fraction.
                    DOTween.To(() => barHealth.value, x => barHealth.value = x, (float)Unit.HP / Unit.MaxHP, .2f);
                    break;
                default: break;
            }
        }

        void OnYichangChanged(object sender, PropertyChangedEventArgs e)
        {
            string temp = e.PropertyName;

            switch (temp)
            {
                case "Drunk":
                case "Poisoned":
                case "Confused":
                case "Injured":
                case "Cramped":
                case "Wounded":
                case "Frozen":
                case "Sprained":
                case "Exhausted":
                case "Sealed":
                    // The listed names are parsed as BattleProperty members, so each case string
                    // must match an enum name exactly or Enum.Parse throws.
                    BattleProperty value = (BattleProperty)Enum.Parse(typeof(BattleProperty), e.PropertyName);
                    if (wgBuffers) wgBuffers.UnitYichangValue(Unit, value);
                    break;
                default:
                    break;
            }
        }

        public void OnAction()
        {
            // Drops the content by 10 units; ExitAction moves it back to 0.
            content.transform.DOLocalMoveY(-10, .2f, false);
            imageOnAction.gameObject.SetActive(true);
            if (wgBuffers)
            {
                // Each OnAction adds these handlers once more, so it must be paired with one
                // ExitAction or RemoveEvent to avoid duplicate calls.
                _unit.PropertyChanged += OnYichangChanged;
                wgBuffers.Show();
                wgBuffers.SetUnit(_unit);
                _unit.Buffer.ItemAdded += wgBuffers.CreateWgBuffer;
                _unit.Buffer.ItemRemove += wgBuffers.RemoveListItemById;
            }
        }

        public void ExitAction()
        {
            content.transform.DOLocalMoveY(0, .2f, false);
            imageOnAction.gameObject.SetActive(false);
            if (wgBuffers)
            {
                _unit.PropertyChanged -= OnYichangChanged;
                _unit.Buffer.ItemAdded -= wgBuffers.CreateWgBuffer;
                _unit.Buffer.ItemRemove -= wgBuffers.RemoveListItemById;
                wgBuffers.Hide();
            }

        }
    }
}
