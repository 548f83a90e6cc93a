/*
 * Keeps a floating health bar over a unit in the 3D view. Assigning Unit colors the bar by party,
 * shows the current HP fraction and subscribes to HP changes. Each frame, Update moves the widget
 * to the screen point above the unit's head.
 */
using DG.Tweening;
using Fenratro.Battle;
using System.ComponentModel;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgUnitHP : UIWidget
    {
        [SerializeField]
        private WgProgressBar barHealth = null;

        [SerializeField]
        private Text txtDistance = null;

        private BattleUnit _unit;

        public com.ootii.Cameras.CameraController CameraController { private get; set; }

        public string Distance { set => txtDistance.text = value; }

        public BattleUnit Unit
        {
            get => _unit;
            set
            {
                // The old unit is unsubscribed before it is replaced, so its HP changes stop
                // moving this bar.
                if (_unit != null)
                {
                    _unit.PropertyChanged -= OnPropertyChanged;
                }
                _unit = value;

                if (_unit == null) return;

                barHealth.value = (float)_unit.HP / _unit.MaxHP;


                switch (_unit.UnitParty)
                {
                    case Party.Player: barHealth.color = UIBattle.PlayerColor; break;
                    case Party.Enemy: barHealth.color = UIBattle.EnemyColor; break;
                    case Party.Companion: barHealth.color = UIBattle.AllyColor; break;
                    case Party.Third: barHealth.color = UIBattle.ThirdPartyColor; break;
                    default: break;
                }

                _unit.PropertyChanged += OnPropertyChanged;
            }
        }

        private void Update()
        {
            // Once a camera is set, a unit is required. The head point is the unit's Position
            // raised by HeadHight along world up.
            if (!gameObject.activeSelf || CameraController == null) return;
            transform.position = CameraController.Camera.WorldToScreenPoint(_unit.Position + Vector3.up * _unit.HeadHight);
        }
        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var temp = e.PropertyName;
            switch (temp)
            {
                case "HP":
                case "MaxHP":
                    // Animates to the new HP fraction over 0.2 seconds; for example, 45 of 60 HP
                    // gives 0.75.
                    DOTween.To(() => barHealth.value, x => barHealth.value = x, (float)Unit.HP / Unit.MaxHP, .2f);
                    break;
                default: break;
            }
        }
    }
}
