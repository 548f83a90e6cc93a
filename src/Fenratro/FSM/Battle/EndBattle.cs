/*
 * Runs the battle state machine's closing state: it fades out the battle UI, then branches on
 * fsm.result. A win removes defeated NPCs or schedules their respawn, rolls loot, splits
 * experience and opens UIBattleSummary, whose Finished event ends the state. A draw or any other
 * result instead waits a fixed delay before sending FINISHED and calling fsm.OnEndBattle. The
 * teammate list and exp value set on those paths are read back in OnDisable. OnDisable copies
 * battle HP, MP and status values onto each teammate's CharacterData, adding exp only on a win,
 * then deletes battle-unit entities and clears UI and camera leftovers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Artemis;
using Ninject;
using ThreeEyedGames;
using EnumsNET;
using Object = UnityEngine.Object;

using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.UI.Battle;
using Fenratro.Utility;

namespace Fenratro.FSM.Battle
{
    public class EndBattle : BattleStateMachine.BattleState
    {
        /// <summary>
        /// Sprite placed on the full-screen board that OnLoseGame fades in.
        /// </summary>
        [SerializeField]
        private Sprite loseBackground;

        [SerializeField]
        private float timeout = 1f;

        /// <summary>
        /// Player-party units captured on a win or a draw; OnDisable iterates this list in those
        /// two results, so it must be set before the state is disabled.
        /// </summary>
        private List<BattleUnit> teammate;

        /// <summary>
        /// Per-unit experience computed in OnWinGame and granted to each teammate in OnDisable.
        /// </summary>
        private int exp;
        /// <summary>
        /// Board instantiated by OnLoseGame; OnDisable destroys it if present.
        /// </summary>
        private Image board;

        [Inject]
        public IDataProvider data { private get; set; }
        [Inject]
        public IEntityManager entityManager { private get; set; }
        [Inject]
        public GameData playData { private get; set; }
        [Inject]
        public UIManager ui { private get; set; }
        [Inject]
        public ITimeSystem time { private get; set; }


        protected override void OnEnable()
        {
            base.OnEnable();

            fsm.Controller.Print("MsgEndBattle", fsm.Config.Id);

            // Fades the battle UI out, and the branch on the result waits until that fade
            // completes.
            fsm.ui.PlayAnimation(false).OnComplete(OnBattleUIFaded);
        }

        private void OnBattleUIFaded()
        {
            fsm.CloseUI();

            // Any result other than Win or Draw, Lose included, takes the Wait(2f) default.
            switch (fsm.result)
            {
                case BattleResult.Win:
                    OnWinGame();
                    break;
                case BattleResult.Draw:
                    // A draw still records the player party so OnDisable can sync their HP, MP and
                    // statuses, but without experience.
                    teammate = fsm.Controller[Party.Player];
                    Wait(0.1f);
                    break;
                default:
                    Wait(2f);
                    break;
            }
        }

        private void OnWinGame()
        {
            // Per-enemy experience formula, evaluated with each defeated unit's level and summed
            // into getExp.
            FormulaItem fm_exp = data.Get<FormulaItem>("fm_battle_exp");
            int getExp = 0;
            // Lazy query over dead enemy and third-party units; it is enumerated again by the
            // automatic drop loop below.
            IEnumerable<BattleUnit> defeatedUnits =
                fsm.Controller.DeadUnit.Where((unit) => unit.UnitParty == Party.Enemy || unit.UnitParty == Party.Third);

            // Battles whose config id is AmbushEventHandler skip this block, so no NPC is removed
            // or scheduled and getExp stays 0.
            bool isAmushEvent = fsm.Config.Id.Equals("AmbushEventHandler");
            if (!isAmushEvent)
            {
                foreach (BattleUnit unit in defeatedUnits)
                {
                    Artemis.Entity entity = entityManager.GetEntity(unit.Id);
                    // This local shadows the injected data provider for the rest of the loop body,
                    // so data.Level below is the defeated unit's level.
                    CharacterData data = entity.GetComponent<CharacterData>();
                    // ResetTime.Item1 decides the NPC's fate: 0 keeps the object, a positive value
                    // destroys it and schedules a respawn, and a negative value destroys it and
                    // removes the NPC.
                    if (data.ResetTime.Item1 != 0)
                    {
                        entity.GetComponent<NpcObjectComponent>().ObjectDestroy();
                        Logger.Log("砍掉 NPC " + data.Id);

                        if (data.ResetTime.Item1 > 0)
                        {
                            // The respawn delay in hours is drawn from the ResetTime range; the
                            // int overload of Random.Range excludes its upper bound, so (4, 8)
                            // yields 4 to 7.
                            int hour = UnityEngine.Random.Range(data.ResetTime.Item1, data.ResetTime.Item2);
                            NPCTimeAction durationAction = new NPCTimeAction();
                            durationAction.npcId = unit.Id;
                            durationAction.hours = hour;
                            durationAction.GetValue();
                            Logger.Log($"NPC {data.Id} {hour} 後重生 !!");
                        }
                        else
                        {
                            CreateRemoveNpcAction createRemoveNpcAction = new CreateRemoveNpcAction();
                            createRemoveNpcAction.id = unit.Id;
                            createRemoveNpcAction.state = CreateRemoveAction.ObjectState.Remove;
                            createRemoveNpcAction.GetValue();
                        }
                    }
                    getExp += fm_exp.EvaluateToInt(("Level", data.Level));
                }
            }

            // EXP
            teammate = fsm.Controller[Party.Player];
            // Splits getExp across the party through a data-driven formula fed the party size and
            // the total.
            int expPerUnit = data.Get<FormulaItem>("fm_exp_sharing").EvaluateToInt(
                ("TeammateCount", teammate.Count), ("Exp", getExp));

            var items = new List<(InventoryEx inv, int count)>();
            // Manual drops come from the config's own list, independent of what the enemies carry.
            if (fsm.Config.IsDropItemManually)
            {
                if (fsm.Config.DropItemSetting.HasData())
                {
                    var list = fsm.Config.DropItemSetting;
                    int length = list.Count;
                    for (int i = 0; i < length; i++)
                    {
                        var item = list[i];
                        if (item == null)
                        {
                            continue;
                        }

                        // A probability of 0 means the item always drops; otherwise the roll runs
                        // 0 to 99, so a probability of 30 drops on rolls 0 to 29.
                        if (item.probability == 0 || UnityEngine.Random.Range(0, 100) < item.probability)
                        {
                            var toAdd = new InventoryEx
                            {
                                ItemId = item.itemId,
                                IsNew = true
                            };
                            // The count is at least 1, and the same InventoryEx instance goes to
                            // both the summary list and the player inventory.
                            items.Add((toAdd, Mathf.Max(1, item.count)));
                            playData.PlayerInventory.Add(toAdd, Mathf.Max(1, item.count));
                        }
                    }
                }
            }
            else
            {
                // Drop-chance formulas keyed by item level, each evaluated with that level cast to
                // an int.
                Dictionary<InventoryLevel, FormulaItem> fmChance =
                    new Dictionary<InventoryLevel, FormulaItem>
                    {
                    { InventoryLevel.White, data.Get<FormulaItem>("fm_ItemLevel_0") },
                    { InventoryLevel.Green, data.Get<FormulaItem>("fm_ItemLevel_1") },
                    { InventoryLevel.Blue, data.Get<FormulaItem>("fm_ItemLevel_2") },
                    { InventoryLevel.Purple, data.Get<FormulaItem>("fm_ItemLevel_3") },
                    { InventoryLevel.Special, data.Get<FormulaItem>("fm_ItemLevel_5") },
                    };

                // 物資掉落設定
                foreach (BattleUnit unit in defeatedUnits)
                {

                    Character enemy = unit.Character;
                    var list = new List<(InventoryEx inv, int count)>();
                    //物品掉落機率
                    foreach (InventoryEx inventory in enemy.Inventory)
                    {
                        // 掉落機率
                        FormulaItem f = fmChance[inventory.Level];
                        // A missing formula yields -1, which no roll of 0 or more can meet, so
                        // items of that level never drop.
                        int frequency = f != null ?
                            f.EvaluateToInt(("ItemLevel", (int)inventory.Level)) : -1;

                        int chance = UnityEngine.Random.Range(0, 100);
                        // The test is inclusive: a frequency of 25 drops on rolls 0 to 25, which
                        // is 26 of the 100 values.
                        if (chance <= frequency)
                        {
                            inventory.IsNew = true;
                            // Rolls divisible by 10 give two copies, capped by what the enemy
                            // holds; for example, a roll of 20 with Count 1 gives 1.
                            int count = Mathf.Min(chance % 10 == 0 ? 2 : 1, inventory.Count);
                            // The player receives a clone, while the summary lists the enemy's own
                            // instance.
                            playData.PlayerInventory.Add(inventory.Clone(), count);
                            items.Add((inventory, count));
                            list.Add((inventory, count));
                        }
                    }
                    // Removal happens in this second loop so enemy.Inventory is not changed while
                    // the loop above is enumerating it.
                    foreach (var i in list)
                    {
                        InventoryEx inventory = i.inv;
                        int count = i.count;

                        // Registers a restock for the looted item before it is taken from the
                        // enemy.
                        Itemreplenish(unit,inventory);//物資補充註冊

                        enemy.Inventory.Remove(inventory, count);
                    }
                    list.Clear();

                        // Equipment is rolled separately, at half chance; a drop is added to the
                        // player but is not taken off the enemy.
                        EquipType[] equiplist = EnumsNET.Enums.GetValues<EquipType>().ToArray();
                        foreach (EquipType type in equiplist)
                        {
                            // 如果該身體部位有裝備
                            if (enemy.Equip.ContainsKey(type))
                            {
                                InventoryEx i = enemy.Equip[type];
                                if (i != null)
                                {
                                    FormulaItem f = fmChance[i.Level];
                                    int frequency = f != null ?
                                        f.EvaluateToInt(("ItemLevel", (int)i.Level)) : -1;

                                    // Uses half the item-level chance: a frequency of 40 drops on
                                    // rolls 0 to 20.
                                    if (UnityEngine.Random.Range(0, 100) <= frequency * 0.5f)
                                    {
                                        var inv = i.Clone(true);
                                        inv.IsNew = true;
                                        playData.PlayerInventory.Add(inv, 1);
                                        items.Add((i, 1));
                                    }
                                }
                            }
                        }
                }
            }

            // 顯示戰鬥結算
            var battleSummary = ui.Open<UIBattleSummary>();
            // The summary gets the party, the per-unit exp and every drop, and its Finished event
            // drives the state transition.
            battleSummary.SetSummary(teammate, expPerUnit, items);
            battleSummary.Finished += OnSummaryFinished;
            battleSummary.PlayTween();

            // Kept for OnDisable, which is where the experience is actually granted.
            exp = expPerUnit;
            // Broadcasts the per-unit exp through the game event bus.
            var args = new NpcExpEventArgs { Exp = expPerUnit };
            Game.Event.Send(args);
        }

        [Button]
        public void OnLoseGame()
        {
            // Loads the board prefab, instantiates it and stretches it over the UI canvas by
            // zeroing both offsets.
            board = Game.Resource.Load<Image>("UI/Fieldboard.prefab");
            board = board.Instantiate();
            board.gameObject.SetActive(true);
            board.transform.SetParent(Game.UI.Canvas.transform);
            board.rectTransform.offsetMin = Vector2.zero;
            board.rectTransform.offsetMax = Vector2.zero;

            // The board starts fully transparent, so the first tween fades the lose background in
            // over 3 seconds. The second tween to the same alpha holds it for another 3 seconds
            // before the system UI opens.
            board.color = new Color(1f, 1f, 1f, 0f);
            board.sprite = loseBackground;
            DOTween.Sequence()
                .Append(board.DOFade(1f, 3f))
                .Append(board.DOFade(1f, 3f))
                .OnComplete(() =>
                {
                    Game.UI.Open<UISystem>();
                })
                .Play();
        }

        private void OnSummaryFinished()
        {
            // Sends FINISHED to the state machine, then notifies it that the battle ended; Wait
            // sends the same pair.
            SendEvent("FINISHED");
            fsm.OnEndBattle();
        }

        private async void Wait(float time)
        {
            // Awaits the float delay; because the method is async void, OnBattleUIFaded returns
            // without waiting for it.
            await time;
            SendEvent("FINISHED");
            fsm.OnEndBattle();
        }

        private void Itemreplenish(BattleUnit unit,InventoryEx itemEx)
        {
            Character enemy = unit.Character;
            // The token ties the restock to this enemy and item: enemy A and item B give A_B.
            string token = $"{enemy.Id}_{itemEx.ItemId}";

            var timeToken = time.GetTimeToken(token);
            // A named token means a restock is already registered for this pair, so duplicates are
            // skipped.
            if (timeToken.Name != null)
                return;


            int replenish = enemy?.ReplenushInterval ?? 0;
            // The enemy's interval, or 0, is adjusted per item, and a non-positive result means
            // the item never restocks.
            replenish = itemEx.GetReplenish(replenish);
            if (replenish <= 0)
            {
                return;
            }

            // Splits the hours into days and hours, so 30 becomes 1 day and 6 hours.
            int replenishDay = replenish / 24;
            int replenishHour = replenish % 24;

            // The action is constructed only for its side effects, with the current time passed as
            // a formatted string.
            new ReplenishAction(enemy.Id, itemEx.ItemId, token, (replenishDay, replenishHour),
                time.CurrentTime.ToString("yyyy/MM/dd HH:mm:ss"));

            Logger.Log($"{enemy.Id}註冊了補貨{itemEx.ItemId}！{replenishDay}天{replenishHour}小時之後補給({time.CurrentTime.AddHours(replenish)})");
        }

        protected override void OnDisable()
        {
            // Writes battle results back onto each teammate's persistent CharacterData; addExp is
            // true only on a win.
            void EndEvent(bool addExp)
            {
                foreach (BattleUnit unit in teammate)
                {
                    CharacterData characterData = entityManager.GetEntity(unit.Id).GetComponent<CharacterData>();
                    int oldLevel = characterData.Level;

                    if (addExp)
                    {
                        characterData.AddExp(exp);
                    }
                    // 同步轉檔前與轉檔後的 HP MP 變化
                    if (characterData.Level == oldLevel)
                    {
                        // HP is clamped to at least 1, so a fallen teammate leaves with 1 HP: HP 0
                        // with MaxHP 120 stores 1. When AddExp changed the level, neither HP nor
                        // MP is copied.
                        characterData.Data[CharacterProperty.HP].Base = Mathf.Clamp(unit.HP, 1, characterData.Data[CharacterProperty.MaxHP].Base);
                        characterData.Data[CharacterProperty.MP].Base = Mathf.Clamp(unit.MP, 0, characterData.Data[CharacterProperty.MaxMP].Base);
                    }

                    // Status values are copied whether or not the level changed.
                    characterData.Data[CharacterProperty.Injured].Base = unit.Injured;
                    characterData.Data[CharacterProperty.Poisoned].Base = unit.Poisoned;
                    characterData.Data[CharacterProperty.Sealed].Base = unit.Sealed;
                    characterData.Data[CharacterProperty.Wounded].Base = unit.Wounded;
                }
            }

            switch (fsm.result)
            {
                case BattleResult.Win:
                    EndEvent(true);
                    break;
                // Lose writes nothing back to the teammates.
                case BattleResult.Lose:
                    break;
                case BattleResult.Draw:
                    EndEvent(false);
                    break;
            }

            // 刪除掉再生類型的敵人 Entity
            entityManager.DeleteEntities(EntityType.BATTLEUNIT);

            if (board)
            {
                Destroy(board);
            }

            // 戰鬥結束，卸除畫面扭曲效果
            DecaliciousRenderer decalRenderer = fsm.cameraController.GetComponent<DecaliciousRenderer>();
            // Exclusions are cleared only when the camera carries the renderer.
            if (decalRenderer)
            {
                decalRenderer.ClearExcludeObject();
            }

            base.OnDisable();
        }

    }
}
