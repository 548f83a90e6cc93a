/*
 * The talent screen, which links a teammate tab strip, a talent-tree selection view and an overlay
 * tree editor. Awake creates the teammate and selection controllers and wires the selection
 * events. Start maps each block's enter event to an input state, attaches the tab view, registers
 * the input selectables and selects the stored teammate index. Choosing a tree opens a UIOverlay
 * holding a WgTalentTree and a new WgTalentTreeController, and closing that overlay detaches the
 * view and refreshes the selection view and its info.
 */
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.GameInput;

namespace Fenratro.UI
{
    public class UITalent : UIForm, ITeammateView
    {
        private enum State
        {
            None = 0,

            Teammmates,
            TreeSelect,
            TreeButton,

            Tree,
        }

        private WgTalentTreeSelectController selectController;
        private WgTalentTreeController treeController;
        private TeammatesController teammateTabController;

        [UnityEngine.SerializeField] private WgTeammateTabs teammareTabs;
        [UnityEngine.SerializeField] private WgTalentSelectView wgTreeSelectView;
        [UnityEngine.SerializeField] private UIBlock wgChangeBlock;
        [UnityEngine.SerializeField] private WgTalentTreeInfo wgTalentInfo;
        [UnityEngine.SerializeField] private WgTalentTree talentTree;

        int idx;

        protected override void Awake()
        {
            base.Awake();
            // The controller starts with no views, and the tab view is attached in Start.
            teammateTabController = new TeammatesController(Game.Teammates, new IView<ITeammate>[0]);
            teammateTabController.OnCharacterChange += OnCharacterChange;
            selectController = new WgTalentTreeSelectController(null);
            selectController.OpenTreeView += OpenTree;
            selectController.UpdateInfo += wgTalentInfo.SetContent;
            selectController.AddView(wgTreeSelectView);
        }

        /// <summary>
        /// Undoes the subscriptions and view attachments made in Awake and Start.
        /// </summary>
        protected override void OnDestroy()
        {
            teammateTabController.OnCharacterChange -= OnCharacterChange;
            teammateTabController.OnClose();
            teammateTabController.RemoveView(teammareTabs);
            teammateTabController = null;
            selectController.OpenTreeView -= OpenTree;
            selectController.UpdateInfo -= wgTalentInfo.SetContent;
            selectController.RemoveView(wgTreeSelectView);
            base.OnDestroy();
        }

        private void OnCharacterChange(ICharacter character)
        {
            if (character == null)
                return;
            // An ICharacter that is not a Character becomes null here before it reaches SetData.
            var c = character as Character;
            wgTreeSelectView.SetData(c);
        }

        protected override void Start()
        {
            // These subscriptions are made before base.Start, and EnterState(Teammmates) runs
            // after the inputs are registered.
            teammareTabs.EnterBlock += () =>
            {
                this.EnterState(UITalent.State.Teammmates);
            };
            wgTreeSelectView.EnterBlock += () =>
            {
                this.EnterState(UITalent.State.TreeSelect);
            };
            wgChangeBlock.EnterBlock += () =>
            {
                this.EnterState(UITalent.State.TreeButton);
            };
            base.Start();
            teammateTabController.AddView(teammareTabs);

            // Registers the tabs, the selection view and the change block under keys 1, 2 and 3,
            // in that order.
            this.SetInput(1, teammareTabs.InputSelectable);
            this.SetInput(2, wgTreeSelectView.InputSelectable);
            this.SetInput(3, wgChangeBlock.InputSelectable);

            this.EnterState(UITalent.State.Teammmates);
            wgTreeSelectView.GetCopperPersons();
            // Selects the teammate at idx, which SetTeammateIndex must set before Start, otherwise
            // it stays 0.
            teammareTabs.ConfrimDown(idx);
            ShowHintOnCharacter();
        }

        private void OpenTree(TalentType type, Character character)
        {
            var overlay = Game.UI.Open<UIOverlay>();
            var tree = overlay.CreateWidget<WgTalentTree>(talentTree);
            // Each call replaces treeController with a new controller, and that controller calls
            // back into selectController.
            treeController = new WgTalentTreeController(character);
            treeController.CloseOtherStartNodes = selectController.UpdateAllStartNodes;
            treeController.OpenNextNode = selectController.OpenNextNode;
            treeController.AddView(tree);

            tree.currentTreeType = type;
            tree.Show();
            overlay.Init(new List<UIInputSelectable>() { tree.InputSelectable });
            // The closure captures this tree and this character, so closing the overlay refreshes
            // the view for the character that was opened.
            overlay.OnClose += () =>
            {
                treeController.RemoveView(tree);
                wgTreeSelectView.UpdateView(character);
                selectController.UpdateInfomation();
            };
        }

        public void SetTeammateIndex(int idx)
        {
            this.idx = idx;
        }

        /// <summary>
        /// Reads the controller's current index, not the idx field.
        /// </summary>
        public int GetTeammateIndex()
        {
            return teammateTabController.TeammateTagIndex;
        }

        public void OnSkillPointChanged(System.Action<int> action)
        {
            teammateTabController.OnSkillPointChanged = action;
        }

        public void OnTalentPointChanged(System.Action<int> action)
        {
            teammateTabController.OnTalentPointChanged = action;
            // The same action is registered on both controllers.
            selectController.OnTalentPointChanged = action;
        }

        /// <summary>
        /// 要在刷新数值之后调用
        /// </summary>
        public void ShowHintOnCharacter()
        {
            // Each entry passes a key and its value to the tab strip to show that teammate's
            // new-point hint.
            var dic = teammateTabController.GetNewPointOfTeammates();
            foreach (var item in dic)
            {
                teammareTabs.ShowCharacterNewPointHint(item.Key, item.Value);
            }
        }
    }
}
