/*
 * Skill screen that links the teammate tabs, the learned-skill tree, the book panel, the skill
 * tree and two on-demand overlays. Awake builds the controllers and wires events between widgets
 * and controllers. Start registers the views, selects the remembered teammate, shows point hints,
 * binds the widgets' input areas to states, and enters the teammate state. Choosing a teammate
 * pushes that character into every widget. Close clears the tree callback, unhooks the tip
 * handlers and detaches the teammate view.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.GameInput;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI.Skill
{
    public class UISkill : UIForm, ITeammateView
    {
        [SerializeField] private WgTeammateTabs teammareTabs;
        [SerializeField] private WgCharacterProperty wgProperty;
        [SerializeField] private WgLearnedTree wgLearnTree;
        [SerializeField] private WgChangeBook wgChangeBook;
        [SerializeField] private UISkillTree wgSkillTree;
        [SerializeField] private WgLearnedType wgLearnedType;
        [SerializeField] private WgInventoryTabs wgBookInventoryTab;
        [SerializeField] private WgInventory wgBookInventory;
        [SerializeField] private WgSkillTreeTip skillTip;

        private enum State
        {
            None,
            Teammmates,
            Learn,
            Book,
            Tree,
            LearnType,
            BookInv,
        }

        int mateCount;
        int mateIndex;
        TeammatesController teammateTabController;
        Character currentCharacter;
        WgLearnedTreeController learnedSkillController;
        WgSkillTreeController skillTreeController;
        StringTableController StringTable;

        //記錄進來時指到哪個隊友
        int idx = 0;

        protected override void Awake()
        {
            base.Awake();
            IniController();
        }

        protected override void Start()
        {
            base.Start();
            // When a widget raises EnterBlock, input focus moves to the state that belongs to that
            // widget.
            teammareTabs.EnterBlock += () => EnterState((int)State.Teammmates);
            wgLearnTree.EnterBlock += () => EnterState((int)State.Learn);
            wgChangeBook.EnterBlock += () => EnterState((int)State.Book);
            wgSkillTree.EnterBlock += () => EnterState((int)State.Tree);
            //隊友控制器AddView
            teammateTabController.AddView(teammareTabs);
            //學習控制器AddView
            learnedSkillController.AddView(wgLearnTree);
            //按指定隊友.
            teammareTabs.ConfrimDown(idx);

            // Runs after the teammate is chosen, so the point hints reflect the current party.
            ShowHintOnCharacter();

            // Only four states are bound to an input area here; LearnType and BookInv get none.
            SetInput((int)State.Teammmates, teammareTabs.InputSelectable);
            SetInput((int)State.Learn, wgLearnTree.InputSelectable);
            SetInput((int)State.Book, wgChangeBook.InputSelectable);
            SetInput((int)State.Tree, wgSkillTree.InputSelectable);
            EnterState((int)State.Teammmates);
        }

        public override void Close()
        {
            // Setting the delegate to null removes every subscriber, including the Updatetree
            // handler added in IniController.
            learnedSkillController.UpdataTree = null;

            skillTreeController.ShowSkillTip -= skillTip.ShowTip;
            skillTreeController.HideTip -= skillTip.Hide;

            teammateTabController.OnClose();
            teammateTabController.RemoveView(teammareTabs);
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // In the Book state, Left and Down go to the focused slider. Left is mapped to Key.Up
            // and Down stays Down. If no slider is focused, or another key is pressed, the base
            // handler runs.
            if(NowState == (int)State.Book)
            {
                if(e.Key == Key.Left || e.Key == Key.Down)
                {
                    var slider = wgChangeBook.CurrentSlider;
                    if (slider != null)
                    {
                        var key = e.Key==Key.Left ? Key.Up : Key.Down;
                        StartCoroutine(Slidering(slider, key));
                    }
                    else
                    {
                        base.OnKeyDown(e);
                    }
                }
                else
                {
                    base.OnKeyDown(e);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        private void IniController()
        {
            StringTable = new StringTableController();

            teammateTabController = new TeammatesController(Fenratro.Game.Teammates);
            teammateTabController.OnCharacterChange += OnCharacterChange;

            // Both controllers start with a null model; the character arrives later through the
            // views.
            learnedSkillController = new WgLearnedTreeController(null);
            learnedSkillController.UpdataTree += Updatetree;

            skillTreeController = new WgSkillTreeController(null);
            skillTreeController.ShowSkillTip += skillTip.ShowTip;
            skillTreeController.HideTip += skillTip.Hide;
            // Changes in the skill tree feed the learned-tree controller, so the learned view
            // follows the book's tree.
            skillTreeController.UpdateTree += learnedSkillController.UpdateModelView;
            skillTreeController.ShowBookExpertText += wgChangeBook.SetExpertText;
            skillTreeController.AddView(wgSkillTree);

            //切換書本事件
            wgChangeBook.OnBookChangeed += Updatetree;
            //打開背包，指定書籍
            wgChangeBook.OnBookClicked += OpenBookInventory;
            //打開學習完的內外功
            wgChangeBook.OnChangeNeigong += () => OpenLearned(WgLearnedSkillController.CellType.NeiGong);
            wgChangeBook.OnChangeCounterSkill += () => OpenLearned(WgLearnedSkillController.CellType.Martial);
            //取消外功與內功
            wgChangeBook.OnCancelNeigong += () => CancelSkill(WgLearnedSkillController.CellType.NeiGong);
            wgChangeBook.OnCancelCounterSkill += () => CancelSkill(WgLearnedSkillController.CellType.Martial);
            //按樹改變修練目標
            wgLearnTree.OnTreeNodeClicked += wgSkillTree.ChangeTree;
        }

        private void OnCharacterChange(ICharacter character)
        {
            // A null character, or the one already shown, is ignored so the widgets and the scroll
            // position are not reset again.
            if (character == null)
                return;

            if (ReferenceEquals(character, currentCharacter))
                return;

            currentCharacter = character as Character;

            wgChangeBook.Model = currentCharacter;
            wgProperty.CharacterID = currentCharacter.Id;
            wgProperty.Model = currentCharacter.Data;
            wgLearnTree.ChangeModel(currentCharacter);
            // An empty book slot makes ?. produce null, and the skill tree receives no tree item.
            wgSkillTree.SetData(currentCharacter, currentCharacter.Equip[EquipType.Book]?.Item as SkillTreeItem);
            wgLearnTree.ResetScroll();
        }

        private void OpenLearned(WgLearnedSkillController.CellType type)
        {
            // The learned-skill list opens in its own overlay layer, which is closed again once a
            // cell is picked.
            var layer = Game.UI.Open<UIOverlay>();

            var widget = layer.CreateWidget(wgLearnedType);
            widget.Show();
            //標題設哪格
            var title = type == WgLearnedSkillController.CellType.NeiGong ?
                StringTable["UISkillNeigongSkill"] : StringTable["UISkillCounterSkill"];

            widget.SetTitle(title);
            //和原本指定內功控制器不同
            var controller = new WglearnedTypeController(currentCharacter, type);

            //內功有選到東西
            controller.OnCellCkick += (icon, text, color) =>
            {
                // The chosen type decides whether the book panel's neigong slot or its
                // counter-skill slot shows the picked icon, text and color.
                if(type == WgLearnedSkillController.CellType.NeiGong)
                {
                    wgChangeBook.SetNeigong(icon, text, color);
                }
                else if(type == WgLearnedSkillController.CellType.Martial)
                {
                    wgChangeBook.SetCounterSkill(icon, text, color);
                }

				//猜測是因為有重新指定內功，改變了技能能量的關係，刷新一次技能樹.
				new Fenratro.Utility.Timer(0.1f, () =>
				{
					// The refresh runs 0.1 seconds after the pick, on a timer.
					wgLearnTree.UpdateView(currentCharacter);
				}).Start();

                layer.Close();
            };
            //設定石st詳細
            controller.OnCellSelect += widget.ShowSkillTip;
            //關閉細節
            controller.OnCellDeselect += widget.HideSkillTip;
            controller.RefreshNavigation += widget.RefreshNavigation;
            // The overlay's input is set up the first time the cell count changes; the handler
            // then clears itself, so this runs only once.
            widget.OnCellCountChange += () =>
            {
                layer.Init(new List<UIInputSelectable>() { widget.InputSelectable });
                widget.OnCellCountChange = null;
            };

            // The learned tree stays hidden while the overlay is open and is shown again when the
            // overlay closes.
            wgLearnTree.Hide();
            layer.OnClose += wgLearnTree.Show;
            controller.AddView(widget);

            // Called after AddView so the controller already has its view when the character and
            // type are loaded.
            widget.ChangeCharacter(currentCharacter, type);
            widget.HideSkillTip();
        }

        private void Updatetree(SkillTreeItem tree)
        {
            //技能樹改樣貌
            wgSkillTree.SetData(currentCharacter, tree);
            // After the skill tree changes, the learned tree is redrawn for the same character.
            wgLearnTree.UpdateView(currentCharacter);
        }

        private void CancelSkill(WgLearnedSkillController.CellType type)
        {
            // A short-lived controller is used only to write an empty value into the chosen slot.
            var controller = new WglearnedTypeController(currentCharacter, type);

            //內外功設為空。
            if (type == WgLearnedSkillController.CellType.NeiGong)
            {
                controller?.ApplyNeigong(string.Empty);
            }
            else if (type == WgLearnedSkillController.CellType.Martial)
            {
                controller?.ApplyCounterSkill(string.Empty);
            }

            // Both panels are refreshed so the cleared slot and any tree changes that follow
            // become visible.
            wgChangeBook.UpdateView();
            wgLearnTree.UpdateView(currentCharacter);
        }

        private void OpenBookInventory()
        {
            // Starts with no views; the inventory widget is added with AddView at the end.
            var bookController = new SkillBookInventoryController(Game.PlayData.PlayerInventory, currentCharacter, Array.Empty<IView<Inventory>>());
            //瓶蓋(changeBook請求技能改變)
            bookController.UpdateSkillTree = wgSkillTree.ChangeTree;

            var layer               = Game.UI.Open<UIOverlay>();
            var tab                 = layer.CreateWidget(wgBookInventoryTab);
            // Switching tabs is passed straight to the controller, which decides what the
            // inventory lists.
            tab.ConfrimDownEvent    = bookController.OnTabChange;
            tab.Show();
            var inventory           = layer.CreateWidget(wgBookInventory);
            inventory.Controller    = bookController;
            inventory.Show();

            // The overlay's input moves across two areas, the tab first and then the inventory.
            layer.Init(new List<UIInputSelectable>() { tab.InputSelectable, inventory.InputSelectable });
            layer.OnClose += () =>
            {
                // Drops the local reference when the overlay closes.
                bookController = null;
            };
            bookController.AddView(inventory);
        }

        private IEnumerator Slidering(WgInputSlider slider, Key key)
        {
            // Changes the value by one step and then waits 0.1 seconds; nothing follows the wait,
            // so each key press moves the slider once.
            slider.ChangeValue(key);

            yield return new WaitForSeconds(0.1f);
        }

        //===================================ITeammateView==================================================
        public void SetTeammateIndex(int idx)
        {
            // Read in Start by ConfrimDown, so it only takes effect if set before Start runs.
            this.idx = idx;
        }

        public int GetTeammateIndex()
        {
            // Returns the controller's current tab index, not the index stored by
            // SetTeammateIndex.
            return teammateTabController.TeammateTagIndex;
        }

        public void OnSkillPointChanged(Action<int> action)
        {
            wgSkillTree.RemoveEvent();//避免重複註冊，這裡會消除書本技能，

            // The teammate controller keeps only the latest action because it is assigned, while
            // the book widget's event gains one more handler on each call.
            teammateTabController.OnSkillPointChanged = action;
            wgChangeBook.OnBookChanged += action;
            wgSkillTree.AddEvent(action);//重新註冊技能樹
        }

        public void OnTalentPointChanged(Action<int> action)
        {
            // Assignment replaces any action given earlier.
            teammateTabController.OnTalentPointChanged = action;
        }

        public void ShowHintOnCharacter()
        {
            // Each entry pairs a teammate key with its hint value, and both are passed unchanged
            // to the tab widget.
            foreach (var item in teammateTabController.GetNewPointOfTeammates())
            {
                teammareTabs.ShowCharacterNewPointHint(item.Key, item.Value);
            }
        }
    }
}
