/*
 * Blacksmith tab screen: after the base tab setup it installs a UIBlacksmithController as the
 * shared controller and sends each help-button click to that controller's OpenHelp.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class UIBlacksmith : UIBaseTabs
    {
        [SerializeField]
        private Button btnHelp;

        protected override void Awake()
        {
            base.Awake();
            // Set right after base.Awake; the help callback casts this field back to
            // UIBlacksmithController on each click.
            controller = new UIBlacksmithController();

            btnHelp.onClick.AddListener(() =>
            {
                (controller as UIBlacksmithController).OpenHelp();
            });
        }

        protected override void OnDestroy()
        {
            btnHelp.onClick.RemoveListener(() =>
            {
                (controller as UIBlacksmithController).OpenHelp();
            });
            base.OnDestroy();
        }
    }
}
