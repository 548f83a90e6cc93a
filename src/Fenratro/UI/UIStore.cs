/*
 * Runs the trade screen between the player and one NPC entity through four inventory controllers:
 * the player's stock, the player's offer pane, the NPC's stock and the NPC's offer pane.
 * SetNpcEntity must run before the screen is used, because it builds the controllers and wires
 * their events and then subscribes the widgets to them. Through these events, moving an item out
 * of one pane adds it to the opposite pane, and money changes flow into the matching text fields.
 * Show pushes the form onto the input stack and registers each State with a widget's selectable.
 * TransactionClick checks the offer against the NPC's Money favorite and both sides' money, raises
 * area friendliness and then commits through the controllers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Artemis;
using Fenratro.Audio;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.GameInput;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Fenratro.UI
{
    public class UIStore : UIForm
    {
        /// <summary>
        /// Each value is cast to int and used as the key for SetInput and EnterState; Show
        /// registers every value except None.
        /// </summary>
        private enum State
        {
            None,
            PlayerInventoryTypes,
            PlayerInventory,
            PlayerSelectInventory,
            NpcSelectInventory,
            NpcInventoryTypes,
            NpcInventory,
            Confirm
        }

        [SerializeField]
        private Text titleText;

        [SerializeField] private WgInventoryTabs playerInventoryTabs;

        [SerializeField] private WgInventory playerInventory;

        [SerializeField] private WgInventory playerSelectInventory;

        [SerializeField]
        private Image playerMoneyIcon;

        [SerializeField]
        private Text playerMoneyTitle;

        [SerializeField] private Text playerMoney;

        [SerializeField] private Image playerSelectMoneyIcon;

        [SerializeField] private Text playerSelectMoney;

        [SerializeField] private Image playerHeadImage;

        [SerializeField] private WgInventoryTabs npcInventoryTabs;

        [SerializeField] private WgInventory npcInventory;

        [SerializeField] private WgInventory npcSelectInventory;

        [SerializeField]
        private Image npcMoneyIcon;

        [SerializeField]
        private Text npcMoneyTitle;

        [SerializeField] private Text npcMoney;

        [SerializeField] private Image npcSelectMoneyIcon;

        [SerializeField] private Text npcSelectMoney;

        [SerializeField] private Image npcHeadImage;

        [SerializeField]
        private GameObject npcWarning;

        [SerializeField] private UIBlock wgTransaction;

        [SerializeField] private WgButton transaction;

        [SerializeField] private Text transactionText;

        [SerializeField] private WgInventoryTip tip;

        /// <summary>
        /// TransactionClick plays these once each: the success sound after a committed trade, and
        /// the fail sound for each rejected check.
        /// </summary>
        [SerializeField] protected SoundEffect TradingSuccessSound = new SoundEffect("TradingSuccess");

        [SerializeField] protected SoundEffect TradingFailSound = new SoundEffect("TradingFail");


        /// <summary>
        /// Created in Awake and indexed by key to pick the title and button texts.
        /// </summary>
        private StringTableController StringTable;

        private PlayerStoreInventoryController playerInventoryController;

        private NpcStoreInventoryController npcInventoryController;

        private PlayerSelectInventoryController playerSelectInventoryContoller;

        private NpcSelectInventoryController npcSelectInventoryController;

        /// <summary>
        /// Created in Awake with a five-second duration; its callback hides npcWarning, so a
        /// warning from ShowNpcWarning disappears when the countdown ends.
        /// </summary>
        private Timer timer;

        protected override void Awake()
        {
            base.Awake();
            StringTable = new StringTableController();
            // The null check keeps the callback from failing when no warning object is assigned in
            // the inspector.
            timer = new Timer(5f, () =>
            {
                if (npcWarning != null)
                {
                    npcWarning.gameObject.SetActive(false);
                }
            });
        }

        /// <summary>
        /// Uses the controllers that InitializationController creates, so it must run after it.
        /// Hooking each widget's EnterBlock to EnterState keeps the form's State in step with
        /// whichever block gets focus. Tab confirm presses go straight to the matching controller's
        /// OnTabChanged, and the transaction button calls TransactionClick.
        /// </summary>
        private void AddListeners()
        {
            playerInventoryTabs.EnterBlock += () => { EnterState((int) State.PlayerInventoryTypes); };
            playerInventory.EnterBlock += () => { EnterState((int) State.PlayerInventory); };
            playerSelectInventory.EnterBlock += () => { EnterState((int) State.PlayerSelectInventory); };
            npcInventoryTabs.EnterBlock += () => { EnterState((int) State.NpcInventoryTypes); };
            npcInventory.EnterBlock += () => { EnterState((int) State.NpcInventory); };
            npcSelectInventory.EnterBlock += () => { EnterState((int) State.NpcSelectInventory); };
            wgTransaction.EnterBlock += () => { EnterState((int) State.Confirm); };
            playerInventoryTabs.ConfrimDownEvent += playerInventoryController.OnTabChanged;
            npcInventoryTabs.ConfrimDownEvent += npcInventoryController.OnTabChanged;
            transaction.Confrim.DownEvent.AddListener(TransactionClick);
        }

        /// <summary>
        /// UIOPEN goes to the main state machine, and the input push routes keys to OnKeyDown and
        /// OnKeyUp. Every State gets its selectable before the first EnterState, so focus starts on
        /// the player's tabs.
        /// </summary>
        public override void Show()
        {
            base.Show();
            Game.FSM.SendEvent("UIOPEN");
            Game.Input.Push(this);
            SetInput((int) State.PlayerInventoryTypes, playerInventoryTabs.InputSelectable);
            SetInput((int) State.PlayerInventory, playerInventory.InputSelectable);
            SetInput((int) State.PlayerSelectInventory, playerSelectInventory.InputSelectable);
            SetInput((int) State.NpcSelectInventory, npcSelectInventory.InputSelectable);
            SetInput((int) State.NpcInventoryTypes, npcInventoryTabs.InputSelectable);
            SetInput((int) State.NpcInventory, npcInventory.InputSelectable);
            SetInput((int) State.Confirm, wgTransaction.InputSelectable);
            EnterState((int) State.PlayerInventoryTypes);
        }

        /// <summary>
        /// Builds the controllers for entity e before AddListeners, because AddListeners subscribes
        /// controller methods such as OnTabChanged.
        /// </summary>
        public void SetNpcEntity(Entity e)
        {
            InitializationController(e);
            AddListeners();
        }

        /// <summary>
        /// The player stock wraps Game.PlayData.PlayerInventory and the NPC stock wraps e's
        /// CharacterData inventory, while both offer panes start from new, empty Inventory objects.
        /// Without an NpcObjectComponent on e, npcId is null and is still passed to
        /// NpcSelectInventoryController.
        /// </summary>
        private void InitializationController(Entity e)
        {
            playerInventoryController =
                new PlayerStoreInventoryController(Game.PlayData.PlayerInventory);
            playerSelectInventoryContoller = new PlayerSelectInventoryController(new Inventory());
            Inventory npcInventory = e.GetComponent<CharacterData>().Inventory;
            var npc = e.GetComponent<NpcObjectComponent>()?.Npc;
            string npcId = npc?.Id;
            npcInventoryController = new NpcStoreInventoryController(e, npcInventory);
            npcSelectInventoryController = new NpcSelectInventoryController(npcId, new Inventory());
            // Every controller is given the NPC stock controller's favorites, so the Money entry
            // read by the title, TransactionClick and OpenOverlay comes from the NPC side.
            npcSelectInventoryController.favorites = playerSelectInventoryContoller.favorites =
                playerInventoryController.favorites = npcInventoryController.favorites;

            // Player stock wiring: money it sends changes the NPC's Money, removed items go into
            // the player's offer pane, and OnOppositeMoneyChange adds to that pane's Money total.
            playerInventoryController.ChangeOtherSideMoney += value => npcInventoryController.Money += value;
            playerInventoryController.AddItemToOpposite += playerSelectInventoryContoller.Model.Add;
            playerInventoryController.OnMoneyChange += value => playerMoney.text = value.ToString();
            playerInventoryController.OnOppositeMoneyChange += value => playerSelectInventoryContoller.Money += value;
            playerInventoryController.SetTabState += playerInventoryTabs.SetTabState;
            playerInventoryController.OpenOverlay += itemEx => OpenOverlay(itemEx, playerInventoryController);
            playerInventoryController.HideTip += tip.Hide;
            playerInventoryController.ShowTip += tip.ShowTip;
            playerInventoryController.SetNewIconState += playerInventoryTabs.SetNewIconState;
            playerInventoryController.ShowNpcWarning += ShowNpcWarning;

            // The player's offer pane sends items onward to the NPC's stock through
            // AddToOtherSide, and back to the player's stock through AddItemToOpposite.
            playerSelectInventoryContoller.AddToOtherSide += npcInventoryController.Model.Add;
            playerSelectInventoryContoller.AddItemToOpposite += playerInventoryController.Model.Add;
            playerSelectInventoryContoller.OnMoneyChange += value => playerSelectMoney.text = value.ToString();
            playerSelectInventoryContoller.OpenOverlay += itemEx => OpenOverlay(itemEx, playerSelectInventoryContoller);
            playerSelectInventoryContoller.HideTip += tip.Hide;
            playerSelectInventoryContoller.ShowTip += tip.ShowTip;

            // Mirror of the player stock wiring; this ShowNpcWarning event always shows
            // StoreNpcFavoriteHaveMoney, whereas the player controller's event passes its own
            // type.
            npcInventoryController.ChangeOtherSideMoney += value => playerInventoryController.Money += value;
            npcInventoryController.AddItemToOpposite += npcSelectInventoryController.Model.Add;
            npcInventoryController.OnMoneyChange += value => npcMoney.text = value.ToString();
            npcInventoryController.OnOppositeMoneyChange += value => npcSelectInventoryController.Money += value;
            npcInventoryController.SetTabState += npcInventoryTabs.SetTabState;
            npcInventoryController.OpenOverlay += itemEx => OpenOverlay(itemEx, npcInventoryController);
            npcInventoryController.HideTip += tip.Hide;
            npcInventoryController.ShowTip += tip.ShowTip;
            npcInventoryController.SetNewIconState += npcInventoryTabs.SetNewIconState;
            npcInventoryController.ShowNpcWarning += () => ShowNpcWarning(TransactionType.StoreNpcFavoriteHaveMoney);

            // The NPC's offer pane sends items onward to the player's stock, and back to the NPC's
            // stock.
            npcSelectInventoryController.AddToOtherSide += playerInventoryController.Model.Add;
            npcSelectInventoryController.AddItemToOpposite += npcInventoryController.Model.Add;
            npcSelectInventoryController.OnMoneyChange += value => npcSelectMoney.text = value.ToString();
            npcSelectInventoryController.OpenOverlay += itemEx => OpenOverlay(itemEx, npcSelectInventoryController);
            npcSelectInventoryController.HideTip += tip.Hide;
            npcSelectInventoryController.ShowTip += tip.ShowTip;

            // Views are attached only after all events are wired; this.npcInventory is the widget
            // field, because the local npcInventory above holds the entity's Inventory.
            playerInventoryController.AddView(playerInventory);
            playerSelectInventoryContoller.AddView(playerSelectInventory);
            npcInventoryController.AddView(this.npcInventory);
            npcSelectInventoryController.AddView(npcSelectInventory);

            npcHeadImage.overrideSprite = npcInventoryController.HeadImage;


            playerHeadImage.overrideSprite = playerInventoryController.HeadImage;

            //判斷Tittle 交易不是
            bool isFavorite = (npcInventoryController.favorites[InventoryType.Money] > 0);
            // Money favorite above zero selects the Transaction keys, otherwise the Change keys;
            // for example a Money value of 0 gives UIStoreChangeTitle and UIStoreChange.
            if (titleText != null)
            {
                titleText.text = isFavorite ? StringTable["UIStoreTransactionTitle"] : StringTable["UIStoreChangeTitle"];
            }

            if (transactionText != null)
            {
                transactionText.text = isFavorite ? StringTable["UIStoreTransaction"] : StringTable["UIStoreChange"];
            }

            // The default tab selection is deferred to a coroutine instead of running inside this
            // method.
            StartCoroutine(SetDefaultTabCoroutine());
        }

        /// <summary>
        /// Undoes the subscriptions made in InitializationController and AddListeners and detaches
        /// each view; each controller block is skipped when that controller is null.
        /// </summary>
        private void RemoveListener()
        {
            if (playerInventoryController != null)
            {
                playerInventoryController.ChangeOtherSideMoney -= value => npcInventoryController.Money += value;
                playerInventoryController.AddItemToOpposite -= playerSelectInventoryContoller.Model.Add;
                playerInventoryController.OnMoneyChange -= value => playerMoney.text = value.ToString();
                playerInventoryController.OnOppositeMoneyChange -= value => playerSelectInventoryContoller.Money += value;
                playerInventoryController.SetTabState -= playerInventoryTabs.SetTabState;
                playerInventoryController.OpenOverlay -= itemEx => OpenOverlay(itemEx, playerInventoryController);
                playerInventoryController.HideTip -= tip.Hide;
                playerInventoryController.ShowTip -= tip.ShowTip;
                playerInventoryController.SetNewIconState -= playerInventoryTabs.SetNewIconState;
                playerInventoryController.ShowNpcWarning -= ShowNpcWarning;

                playerInventoryController.RemoveView(playerInventory);
            }

            if (playerSelectInventoryContoller != null)
            {
                playerSelectInventoryContoller.AddToOtherSide -= npcInventoryController.Model.Add;
                playerSelectInventoryContoller.AddItemToOpposite -= playerInventoryController.Model.Add;
                playerSelectInventoryContoller.OnMoneyChange -= value => playerSelectMoney.text = value.ToString();
                playerSelectInventoryContoller.OpenOverlay -= itemEx =>
                    OpenOverlay(itemEx, playerSelectInventoryContoller);
                playerSelectInventoryContoller.HideTip -= tip.Hide;
                playerSelectInventoryContoller.ShowTip -= tip.ShowTip;

                playerSelectInventoryContoller.RemoveView(playerSelectInventory);
            }

            if (npcInventoryController != null)
            {
                npcInventoryController.ChangeOtherSideMoney -= value => playerInventoryController.Money += value;
                npcInventoryController.AddItemToOpposite -= npcSelectInventoryController.Model.Add;
                npcInventoryController.OnMoneyChange -= value => npcMoney.text = value.ToString();
                npcInventoryController.OnOppositeMoneyChange -= value => npcSelectInventoryController.Money += value;
                npcInventoryController.SetTabState -= npcInventoryTabs.SetTabState;
                npcInventoryController.OpenOverlay -= itemEx => OpenOverlay(itemEx, npcInventoryController);
                npcInventoryController.HideTip -= tip.Hide;
                npcInventoryController.ShowTip -= tip.ShowTip;
                npcInventoryController.SetNewIconState -= npcInventoryTabs.SetNewIconState;
                npcInventoryController.RemoveView(npcInventory);
                npcInventoryController.ShowNpcWarning -=
                    () => ShowNpcWarning(TransactionType.StoreNpcFavoriteHaveMoney);
            }

            if (npcSelectInventoryController != null)
            {
                npcSelectInventoryController.AddToOtherSide -= playerInventoryController.Model.Add;
                npcSelectInventoryController.AddItemToOpposite -= npcInventoryController.Model.Add;
                npcSelectInventoryController.OnMoneyChange -= value => npcSelectMoney.text = value.ToString();
                npcSelectInventoryController.OpenOverlay -= itemEx => OpenOverlay(itemEx, npcSelectInventoryController);
                npcSelectInventoryController.HideTip -= tip.Hide;
                npcSelectInventoryController.ShowTip -= tip.ShowTip;
                npcSelectInventoryController.RemoveView(npcSelectInventory);
            }

            playerInventoryTabs.EnterBlock -= () => { EnterState((int) State.PlayerInventoryTypes); };
            playerInventory.EnterBlock -= () => { EnterState((int) State.PlayerInventory); };
            playerSelectInventory.EnterBlock -= () => { EnterState((int) State.PlayerSelectInventory); };
            npcInventoryTabs.EnterBlock -= () => { EnterState((int) State.NpcInventoryTypes); };
            npcInventory.EnterBlock -= () => { EnterState((int) State.NpcInventory); };
            npcSelectInventory.EnterBlock -= () => { EnterState((int) State.NpcSelectInventory); };
            playerInventoryTabs.ConfrimDownEvent -= playerInventoryController.OnTabChanged;
            npcInventoryTabs.ConfrimDownEvent -= npcInventoryController.OnTabChanged;
            // RemoveAllListeners clears every listener on the button's DownEvent, not only
            // TransactionClick.
            transaction.Confrim.DownEvent.RemoveAllListeners();
        }

        /// <summary>
        /// The player stock, NPC offer and player offer controllers get OnClose while still wired;
        /// RemoveListener runs next, and only then does the form leave the input stack and send
        /// FINISHED.
        /// </summary>
        public override void Close()
        {
            playerInventoryController.OnClose();
            npcSelectInventoryController.OnClose();
            playerSelectInventoryContoller.OnClose();
            RemoveListener();
            Game.Input.Pop(this);
            Game.FSM.SendEvent("FINISHED");
            base.Close();
        }

        /// <summary>
        /// Cancel closes the form and returns without reaching base.OnKeyDown; Confrim and
        /// MouseLeft go to the focused block's selectable and then to the base handler.
        /// </summary>
        public override void OnKeyDown(InputEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Cancel:
                    Close();
                    return;
                case Key.Confrim:
                case Key.MouseLeft:
                    blockInputSelectable.OnKeyDown(e.Key);
                    break;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Key-up counterpart of OnKeyDown: Confrim and MouseLeft reach the focused selectable
        /// before the base handler.
        /// </summary>
        public override void OnKeyUp(InputEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Confrim:
                case Key.MouseLeft:
                    blockInputSelectable.OnKeyUp(e.Key);
                    break;
            }

            base.OnKeyUp(e);
        }

        //交易確認
        public void TransactionClick()
        {
            //會找Npc喜好是否有貨幣
            bool isFavorite = true;
            // CheckCount tells whether each offer pane holds anything; the branches below split
            // into both sides offering and at most one side offering.
            bool playerHasSelect = playerSelectInventoryContoller.CheckCount(); //有多筆交易
            bool npcHasSelect = npcSelectInventoryController.CheckCount(); //NPC有多筆交易
            if (playerHasSelect && npcHasSelect)
            {
                // With a Money favorite, change is the player's offer value minus the NPC's. For
                // example, player 300 and NPC 100 give change 200, so the NPC's stock money plus
                // its 100 must reach 300. A negative change checks the player's money the same
                // way, and a change of 0 needs no money check.
                if (npcInventoryController.favorites[InventoryType.Money] > 0)
                {
                    isFavorite = true;
                    //取出玩家current 與 Npc current                    
                    int playerCurrent = playerSelectInventoryContoller.Money;
                    int npcCurrent = npcSelectInventoryController.Money;
                    int change = playerCurrent - npcCurrent;
                    if (change > 0)
                    {
                        //NPC先比較
                        if (npcInventoryController.Money + npcSelectInventoryController.Money < playerCurrent)
                        {
                            ShowNpcWarning(TransactionType.StoreNpcMoneyLacking);
                            TradingFailSound.PlayOnce();
                            return;
                        }
                    }
                    else if (change < 0)
                    {
                        //玩家比較
                        if (playerInventoryController.Money + playerSelectInventoryContoller.Money < npcCurrent)
                        {
                            ShowNpcWarning(TransactionType.StorePlayerMoneyLacking);
                            TradingFailSound.PlayOnce();
                            return;
                        }
                    }
                }
                else
                {
                    // Without a Money favorite the deal is a swap, and the player's offer must be
                    // worth at least the NPC's (80 against 100 fails with
                    // StorePlayerTotalPriceLow). Setting isFavorite to false later skips the money
                    // settlement.
                    isFavorite = false;
                    if (playerSelectInventoryContoller.Money < npcSelectInventoryController.Money)
                    {
                        ShowNpcWarning(TransactionType.StorePlayerTotalPriceLow);
                        TradingFailSound.PlayOnce();
                        return;
                    }
                }
            }
            else
            {
                // With at most one side offering, the trade goes ahead only when the NPC takes
                // money and at least one pane holds something.
                if (npcInventoryController.favorites[InventoryType.Money] <= 0)
                {
                    ShowNpcWarning(TransactionType.StoreNoItemTransaction);
                    TradingFailSound.PlayOnce();
                    return;
                }


                if (!playerHasSelect && !npcHasSelect)
                {
                    ShowNpcWarning(TransactionType.StoreNoItemTransaction);
                    TradingFailSound.PlayOnce();
                    return;
                }

                // A one-sided offer is paid in money: the NPC's stock money must cover the
                // player's offer, and the player's money must cover the NPC's offer. isFavorite
                // keeps its initial true value here, so money is settled below.
                if (playerSelectInventoryContoller.Money > npcInventoryController.Money)
                {
                    ShowNpcWarning(TransactionType.StoreNpcMoneyLacking);
                    TradingFailSound.PlayOnce();
                    return;
                }
                else if (npcSelectInventoryController.Money > playerInventoryController.Money)
                {
                    ShowNpcWarning(TransactionType.StorePlayerMoneyLacking);
                    TradingFailSound.PlayOnce();
                    return;
                }
            }

            //開始算npc增加的好感 和 計算，

            int friendly = (playerSelectInventoryContoller.Money +
                            npcSelectInventoryController.Money) / GameConfig.SellMoneyPerFriendly;
            // friendly is the combined offer value divided by SellMoneyPerFriendly with integer
            // division; for example 250 + 130 with a divisor of 100 gives 3. With no NpcItem the
            // method returns here, after the checks but before any money or item moves, and plays
            // no sound.
            var npcItem = npcSelectInventoryController.NpcItem;
            if (npcItem == null)
                return;

            // Each area of the NPC whose int value exceeds 100 gains friendly points in
            // Game.PlayData.AreaFriendly; no area changes when friendly is 0.
            if (friendly > 0 && npcItem.Area.HasData())
            {
                foreach (var myarea in npcItem.Area)
                {
                    if ((int) myarea > 100)
                        Game.PlayData.AreaFriendly[myarea] += friendly;
                }
            }

            // Money is settled only in money trades: each stock controller's Transaction receives
            // the opposite side's offer value, and UpdateMoney then runs on both.
            if (isFavorite)
            {
                playerInventoryController.Transaction(npcSelectInventoryController.Money);
                npcInventoryController.Transaction(playerSelectInventoryContoller.Money);
                playerInventoryController.UpdateMoney();
                npcInventoryController.UpdateMoney();
            }

            // Both offer panes commit through their own Transaction in every accepted trade, swaps
            // included.
            playerSelectInventoryContoller.Transaction();
            npcSelectInventoryController.Transaction();

            TradingSuccessSound.PlayOnce();
        }

        /// <summary>
        /// ShowNpcWarning uses type.ToString() as the string-table key, so these names must match
        /// StringTableItem keys.
        /// </summary>
        public enum TransactionType
        {
            StoreNoItemTransaction,
            StorePlayerMoneyLacking,
            StorePlayerTotalPriceLow,
            StoreNpcMoneyLacking,
            StorePlayerNoFavarites,
            StoreNpcFavoriteHaveMoney,
            StoreNpcDontWant
        }

        /// <summary>
        /// Sets the text on every call. If the timer is idle, it shows the warning and starts the
        /// countdown; otherwise it calls Reset on the running timer instead of starting it again.
        /// </summary>
        public void ShowNpcWarning(TransactionType type)
        {
            string message = Game.Data.Get<StringTableItem>(type.ToString()).StringValue;
            npcWarning.GetComponentInChildren<Text>().text = message;
            if (!timer.IsRunning)
            {
                npcWarning.gameObject.SetActive(true);
                timer.Start();
                return;
            }

            timer.Reset();
        }

        /// <summary>
        /// Opens a count picker over the store for itemEx: OK passes the chosen count to the
        /// controller's RemoveCell and closes the overlay, and Cancel only closes it. Offer panes
        /// (CharacterSelectInvnetoryController) start at the full stack count, stock panes at 1,
        /// and ShowCountPanel receives itemEx.Count.
        /// </summary>
        public void OpenOverlay(InventoryEx itemEx, StoreInventoryController contoller)
        {
            var overlay = Game.UI.Open<UIOverlay>();
            var panelGo = Game.Resource.Load<WgCountPanel>("UI/Widget/Store/WgCountPanel.prefab");
            var countPanel = overlay.CreateWidget<WgCountPanel>(panelGo);
            countPanel.OkClicked += (int count) =>
            {
                // Taking from the NPC's stock while it has a Money favorite shows
                // StoreNpcFavoriteHaveMoney, and the removal still goes ahead.
                if (contoller is NpcStoreInventoryController &&
                    contoller.favorites[InventoryType.Money] > 0)
                    ShowNpcWarning(TransactionType.StoreNpcFavoriteHaveMoney);
                contoller.RemoveCell(itemEx, count);
                overlay.Close();
            };
            countPanel.CancelClicked += () => { overlay.Close(); };
            if (contoller is CharacterSelectInvnetoryController)
                countPanel.SetCurrent(itemEx.Count);
            else
                countPanel.SetCurrent(1);
            countPanel.ShowCountPanel(itemEx.Count);
            // The overlay's input is limited to the count panel's selectable.
            overlay.Init(new List<UIInputSelectable>() { countPanel.InputSelectable });
        }

        /// <summary>
        /// Switches all ten money widgets, icons, titles and values on both sides, on or off
        /// together.
        /// </summary>
        private void MoneyDisplay(bool display)
        {
            playerMoneyIcon.gameObject.SetActive(display);
            playerMoneyTitle.gameObject.SetActive(display);
            playerMoney.gameObject.SetActive(display);
            playerSelectMoneyIcon.gameObject.SetActive(display);
            playerSelectMoney.gameObject.SetActive(display);
            npcMoneyIcon.gameObject.SetActive(display);
            npcMoneyTitle.gameObject.SetActive(display);
            npcMoney.gameObject.SetActive(display);
            npcSelectMoneyIcon.gameObject.SetActive(display);
            npcSelectMoney.gameObject.SetActive(display);
        }

        /// <summary>
        /// Waits for the end of the frame before selecting default tabs. A false result from the
        /// player tabs' SetDefaultSeletedTab shows StorePlayerNoFavarites.
        /// </summary>
        IEnumerator SetDefaultTabCoroutine()
        {
            yield return new WaitForEndOfFrame();
            npcInventoryTabs.SetDefaultSeletedTab();
            if (!playerInventoryTabs.SetDefaultSeletedTab()) //如果沒有喜好的東西 來回提示
            {
                ShowNpcWarning(TransactionType.StorePlayerNoFavarites);
            }
        }
    }
}
