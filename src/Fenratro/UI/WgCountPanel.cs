/*
 * Lets the player pick a count between zero and a maximum using add and less buttons, and shows it
 * as current / total. The pick is reported through OkClicked, or dropped through CancelClicked.
 * ShowCountPanel sets the maximum and SetCurrent sets the starting value.
 */
using System;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

namespace Fenratro.UI
{
    public class WgCountPanel : UIBlock
    {
        [SerializeField]
        private WgButton ok;
        [SerializeField]
        private WgButton cancel;
        [SerializeField]
        private WgButton add;
        [SerializeField]
        private WgButton less;
        [SerializeField]
        private Text count;

        public Action<int> OkClicked;
        public Action CancelClicked;

        private int current = 0;
        private int totalCount = 0;
        
        protected override void Awake()
        {
            base.Awake();
            ok.Confrim.DownEvent.AddListener(OkOnClick);
            cancel.Confrim.DownEvent.AddListener(CancelOnClick);
            add.Confrim.DownEvent.AddListener(AddCount);
            less.Confrim.DownEvent.AddListener(LessCount);
        }

        public void SetCurrent(int _current)
        {
            // The value is stored as given, without clamping to the range.
            current = _current;
            SetCount();
        }

        private void AddCount()
        {
            // Example: with a total of 5, add stops at 5 and less stops at 0.
            if (current >= totalCount)
            {
                return;
            }
            current++;
            SetCount();
        }

        private void LessCount()
        {
            if (current == 0)
            {
                return;
            }
            current--;
            SetCount();
        }

        public void ShowCountPanel(int count)
        {
            // Only the maximum changes here, and current keeps its previous value.
            totalCount = count;
            SetCount();
        }

        public void OkOnClick()
        {
            OkClicked?.Invoke(current);
        }

        public void CancelOnClick()
        {
            CancelClicked?.Invoke();
        }

        private void SetCount()
        {
            // Renders as, for example, "3  /  5".
            count.text = $"{current}  /  {totalCount}";
        }
    }
}
