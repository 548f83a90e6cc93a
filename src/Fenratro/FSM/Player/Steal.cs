/*
 * Runs a timed pickpocket attempt on the nearest NPC. OnEnable turns away animal, dead or empty
 * targets with a hint, then merges the NPC's bag and equipped items into one list alongside a list
 * of success percentages. A repeating one-second timer rolls each nearby NPC's chance to notice.
 * If every one of the NoticeNumber ticks passes unnoticed, the steal window opens with success,
 * fail and exit callbacks; being noticed runs FailSteal, then FailCallBack a second later. Most
 * routes end in ExitSteal, which sets isFinish so that LateUpdate sends FINISHED.
 */
using System.Collections.Generic;
using UnityEngine;
using Artemis;
using Ninject;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Events;
using Fenratro.UI;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Audio;

namespace Fenratro.FSM.Player
{
    public class Steal : PlayerState
    {
        [DisplayName("周圍NPC會被阻擋視野的Layer")]
        public LayerMask stealMask;
        [DisplayName("檢測發現機率的總次數")]
        public int NoticeNumber = 3;
        [DisplayName("周圍NPC可以發現的距離")]
        public float NoticeDistance = 5f;

        /// <summary>
        /// Stays true until some item gets a non-zero raw result in ComputeProbabilitys; while
        /// true, OnEnable shows the zero-chance hint and stops.
        /// </summary>
        private bool IsProbabilityZero = true;
        /// <summary>
        /// Gets one percentage per ComputeProbabilitys call, in visiting order: bag items first,
        /// then equipped ones. It is handed to UISteal together with nearestInventory.
        /// </summary>
        private List<int> itemProbabilitys = new List<int>();
        [SerializeField]
        protected SoundEffect StealSound = new SoundEffect("Steal");
        [SerializeField]
        protected SoundEffect NoticeSound = new SoundEffect("Notice");

        [Inject]
        public GameData PlayData { private get; set; }

        [Inject]
        public EventRouter EventRouter { private get; set; }

        [Inject]
        public IResourceProvider Resource { private get; set; }

        [Inject]
        public UIManager UI { private get; set; }

        [Inject]
        public IDataProvider Data { internal get; set; }

        [Inject]
        public ITimeSystem Time { internal get; set; }

        //UIController
        UISteal uiSteal;

        /// <summary>
        /// Loaded once, then only shown or hidden on later attempts.
        /// </summary>
        WgFilled slider;

        private Timer timer;
        /// <summary>
        /// Counts completed notice ticks; together with the timer's elapsed time it fills the
        /// slider.
        /// </summary>
        private int number;

        private bool isFinish;
        /// <summary>
        /// Set once the notice rolls are over, by detection, by reaching NoticeNumber, or by
        /// ExitSteal; StopTimer then halts the timer.
        /// </summary>
        private bool isTimerOver;
        /// <summary>
        /// Only the talk callback in FailCallBack sets this; it lets ExitSteal turn the noticing
        /// NPC back to noticeFace.
        /// </summary>
        private bool isTalkEnd;
        EmptyController emptyController;

        Entity noticeEntity;
        /// <summary>
        /// The noticing NPC's rotation before it turned toward the player.
        /// </summary>
        Quaternion noticeFace;
        Entity nearestEntity;
        NpcObjectComponent nearestCulling;
        CharacterData characterData;
        Inventory nearestInventory;
        /// <summary>
        /// Bag size before the equipped items are appended; SuccessSteal uses it to tell bag
        /// indices from equipment indices.
        /// </summary>
        int count;
        List<InventoryEx> equippingItem;

        private void Init()
        {
            noticeEntity = null;
            noticeFace = Quaternion.identity;
            nearestEntity = null;
            nearestCulling = null;
            
            // A fresh empty inventory, so a run that exits early never works on the previous
            // target's items.
            nearestInventory = new Inventory();

            isTimerOver = isFinish = false;
            itemProbabilitys.Clear();
            IsProbabilityZero = true;
            timer = null;
            number = 0;
        }

        protected override void OnEnable()
        {
            // 確保傳入狀態
            base.OnEnable();

            Init();

            nearestEntity = fsm.NearestEntity;
            nearestCulling = nearestEntity?.GetComponent<NpcObjectComponent>();
            characterData = nearestEntity?.GetComponent<CharacterData>();

            // This exit sets isFinish without calling ExitSteal, so LateUpdate simply sends
            // FINISHED.
            if (nearestEntity == null)
            {
                isFinish = true;
                Logger.Log("沒有靠近的NPC");
                return;
            }

            if (characterData != null)
            {
                var creatureType = characterData.CreatureType;
                // Animals and creature type codes 101 to 109 get the same hint.
                if (creatureType == CreatureType.Animal || ((int)creatureType >= 101 && (int)creatureType <= 109))
                {
                    ShowUIHint(HintType.StealAnimal);
                    return;
                }
            }

            //沒有物品時直接結束
            var n_status = NpcStatus.Normal;
            // An NPC without Npc data counts as Normal.
            if (nearestCulling?.Npc != null)
            {
                n_status = nearestCulling.Npc.CurrentStatus;
            }
            if (n_status == NpcStatus.Dead)
            {
                ShowUIHint(HintType.StealInventoryNull);
                return;
            }

            //UI 顯示
            fsm.FaceTo(nearestEntity);

            // Turns the dialog billboard system off for the attempt; ExitSteal sends true to turn
            // it back on.
            var message = new ArtemisSystemArgs(typeof(DialogBillboardSystem), false);
            EventRouter.Send(message);

            if (nearestCulling == null)
            {
                isFinish = true;
                Logger.Log("沒有靠近的NPC");
                return;
            }

            //準備清單
            if (equippingItem == null)
            {
                equippingItem = new List<InventoryEx>();
            }
            equippingItem.Clear();

            // nearestInventory becomes the NPC's inventory. Equipped items are added here and
            // taken back out by RemoveEquip in ExitSteal.
            if (characterData != null)
            {
                nearestInventory = characterData.Inventory;
                // For example, with 3 bag items and 2 equipped, count is 3 and indices 3 and 4 are
                // equipment.
                count = nearestInventory.Count;
                nearestInventory.ForEach(item =>
                {
                    item.IsNew = false;
                    ComputeProbabilitys(item);
                });

                characterData.Equip.ForEach(item =>
                {
                    if (item.Value != null)
                    {
                        ComputeProbabilitys(item.Value, true, item.Key);
                        nearestInventory.Add(item.Value, 1);
                        equippingItem.Add(item.Value);
                    }
                });
            }
            // The count includes the appended equipment, so an NPC with an empty bag but worn gear
            // can still be robbed.
            if (nearestInventory.Count == 0)
            {
                ShowUIHint(HintType.StealInventoryNull);
                return;
            }

            if (IsProbabilityZero)
            {
                ShowUIHint(HintType.StealProbabilityZero);
                return;
            }

            if (slider == null)
            {
                var prefab = Resource.Load<WgFilled>("UI/Widget/WgStealSlider.prefab");
                var pos = prefab.transform.localPosition;
                slider = prefab.Instantiate();
                slider.transform.SetParent(UI.Canvas.transform);
                slider.transform.localPosition = pos;
                slider.transform.localScale = Vector3.one;
            }
            else
            {
                slider.gameObject.SetActive(true);
            }

            //UI提示啟動
            //偷竊聲音開始連續
            timer = new Timer(1, NoticeProbability) { IsRepeating = true };
            timer.Start();
            fsm.animation.Steal = true;

            StealSound.PlayRepeat();
        }

        protected override void OnDisable()
        {
            // If the state is left while the rolls are still running, the timer stops and the
            // slider is hidden here.
            if (timer != null && timer.IsRunning)
            {
                timer.Stop();
                slider.gameObject.SetActive(false);
            }
            // Runs ExitSteal only if it has not run yet, so its cleanup is not repeated.
            if (!isFinish)
            {
                ExitSteal();
            }
            fsm.isSteal = false;
            fsm.animation.Steal = false;
            base.OnDisable();
        }

        void LateUpdate()
        {
            // The fill is whole ticks plus the current tick's elapsed time, so after 1.4 seconds
            // it shows 1.4 out of NoticeNumber.
            if (slider != null && timer != null && !isTimerOver)
            {
                float value = number + timer.PassTime;
                slider.SetValue(value, NoticeNumber);
            }

            //偷竊過程中手動改變最近的目標物件
            if (!fsm.isCloseEntity)
            {
                //關閉UI
                uiSteal = UI.Get<UISteal>();
                // Losing the close target mid-attempt closes any open steal window and ends the
                // attempt.
                if (uiSteal != null)
                {
                    uiSteal.Close();
                }
                ExitSteal();
            }

            //偷竊動作過程的時候，如果原地的物件消失的時候
            if (!fsm.isSteal)
            {
                //關閉UI
                uiSteal = UI.Get<UISteal>();
                // The same teardown runs when fsm.isSteal is cleared during the attempt.
                if (uiSteal != null)
                {
                    uiSteal.Close();
                }
                ExitSteal();
            }

            StopTimer();
            // isFinish comes from ExitSteal or the no-target exit; either way the state is left.
            if (this.isFinish)
            {
                SendEvent("FINISHED");
            }
        }

        private void StopTimer()
        {
            // Only stops after the rolls end; a timer still running when the state is left is
            // handled by OnDisable.
            if (timer != null && isTimerOver && timer.IsRunning)
            {
                timer.Stop();
                slider.gameObject.SetActive(false);
            }
        }

        private void NoticeProbability()
        {
            // Counted before the rolls, so the NoticeNumber check below includes this tick.
            number++;
            foreach (var entity in fsm.NearEntities)
            {
                var character = entity.GetComponent<NpcObjectComponent>();
                var target = character?.Object;
                if (target == null)
                    continue;

                // 同地區才有警戒
                if (character.Npc.Area.HasData())
                {
                    // An NPC that has areas watches only if it shares one with the target; an NPC
                    // with no area data always watches.
                    bool match = false;
                    foreach (var area in character.Npc.Area)
                    {
                        if (nearestCulling.Npc.Area.HasData())
                        {
                            if (nearestCulling.Npc.Area.Exists(a => a == area))
                            {
                                match = true;
                                break;
                            }
                        }
                    }
                    if (match == false)
                    {
                        continue;
                    }
                }

                if (character?.Npc.CurrentStatus == NpcStatus.Dead)
                    continue;

                var attackerDir = fsm.Player.transform.position - target.transform.position;
                // Maps facing to 0 to 100, higher when the NPC looks away: a dot of 1 (looking at
                // the player) gives 0, side-on gives 50, and facing away gives 100.
                float dot = Mathf.Abs(Vector3.Dot(target.transform.forward, attackerDir.normalized) * 50 - 50);

                //是否面對
                float maxDist = 100.0f;
                // The target itself skips the sleep, range and line-of-sight checks and keeps
                // maxDist at 100.
                if (entity != fsm.NearestEntity)
                {
                    //是否睡著
                    if (character.Npc.CurrentStatus == NpcStatus.Sleeping)
                        continue;
                    float dist = Vector3.Distance(target.transform.position, fsm.Player.transform.position);
                    if (dist > NoticeDistance)
                        continue;

                    var avatar = entity.GetComponent<AvatarComponent>();
                    float height = 0;
                    if (avatar != null)
                    {
                        // Eye height above the NPC's feet, taken from its head attach point minus
                        // 0.15.
                        height = avatar[AttachPointType.ha_Head_F].position.y - entity.GetComponent<PositionComponent>().Position.y - 0.15f;
                    }

                    Vector3 origin = this.fsm.Position + Vector3.up * height;
                    Vector3 delta = character.Object.transform.position + Vector3.up * height - origin;
                    //障礙物阻擋
                    if (Physics.Raycast(origin, delta, dist, stealMask))
                        continue;
                    // Grows with range: at 3 units maxDist is 80, so a side-on NPC gives 50 * 80 /
                    // 100 = 40.
                    maxDist = dist * 10 + 50;
                }

                var e = new InventoryItemEventArgs();
                e.Count = 0;
                // Whatever Count the Stealing event leaves in the args is added to every roll.
                PlayData.OnEvent(BattleEventType.Stealing, e);

                //在視線內
                float probability = dot * maxDist / 100 + e.Count;
                UnityEngine.Random.InitState(System.Guid.NewGuid().GetHashCode());
                // Random.Range(0, 100) returns 0 to 99, and detection needs a roll above
                // probability, so probability is the chance of staying unseen. A target facing
                // away (100) never notices; one facing the player (0) notices 99 times in 100.
                if (UnityEngine.Random.Range(0, 100) > probability)
                {
                    // The first NPC to notice ends the tick; isTimerOver stops further rolls
                    // through StopTimer.
                    isTimerOver = true;
                    FailSteal(character.Npc.Id, entity);
                    return;
                }
            }

            // Reached only when nobody noticed on any of the NoticeNumber ticks.
            if (number == NoticeNumber)
            {
                StealSound.Stop();
                isTimerOver = true;
                uiSteal = UI.Open<UISteal>();

                // The window gets the merged inventory and its percentages. Its callbacks are
                // SuccessSteal with the chosen index, a fail that names the target as the noticer,
                // and ExitSteal.
                uiSteal.OpenInventory
                (
                     nearestInventory,
                     itemProbabilitys,
                     SuccessSteal,
                     () =>
                     {
                         FailSteal(nearestCulling.Npc.Id, nearestEntity);
                     },
                     ExitSteal
                );
            }
        }

        void ComputeProbabilitys(InventoryEx itemEx, bool isEquip = false, EquipType equipType = EquipType.MajorWeapon)
        {
            float theft_value = 0;
            if (itemEx != null)
            {
                InventoryItem item = itemEx.Item;
                bool equiped = isEquip;
                // An equipped weapon depends on how the NPC holds it: the current behaviour's mode
                // is used unless there is none or it is Default, and then the character's own mode
                // is used.
                if (item.ParentType == InventoryType.Weapon && equiped)
                {
                    if (nearestCulling == null)
                        return;
                    if (characterData == null)
                        return;

                    TakeWeaponMode takeMode = TakeWeaponMode.None;
                    if (nearestCulling.CurrentBehavior != null)
                    {
                        takeMode = nearestCulling.CurrentBehavior.TakeWeaponMode;
                    }
                    else
                    {
                        takeMode = characterData.TakeWeaponMode;
                    }
                    if (takeMode == TakeWeaponMode.Default)
                    {
                        takeMode = characterData.TakeWeaponMode;
                    }

                    //偷裝備的計算，雙手武器或單手武器在主手時，是為0
                    if (takeMode == TakeWeaponMode.BothHands || (takeMode == TakeWeaponMode.OneHand && equipType == EquipType.MajorWeapon))
                    {
                        // A two-handed weapon, or a one-handed weapon in the main hand, gets 0.
                        itemProbabilitys.Add(0);
                        return;
                    }
                }
                //偷裝備但是不是武器，而是衣服時
                if (item.Type == InventoryType.Cloth_Armor && equiped)
                {
                    // Worn armor gets 0 as well.
                    itemProbabilitys.Add(0);
                    return;
                }

                int price = item.StealValue;
                int myLevel = PlayData.Player.Level;
                int enemyLevel = characterData.Level;

                int wearing = isEquip ? 1 : 0;

                // How many times this NPC has been robbed; SuccessSteal raises it.
                int stolen = nearestCulling.Npc.Flag["f_Stolen"];

                int friendship = 0;
                // Friendship is the integer mean of the player's friendliness across the NPC's
                // areas, so 30 and 41 give 35.
                if (nearestCulling.Npc.Area.HasData())
                {
                    foreach (var area in nearestCulling.Npc.Area)
                    {
                        friendship += PlayData.AreaFriendly[area];
                    }
                    if (nearestCulling.Npc.Area.Count > 0)
                    {
                        friendship /= nearestCulling.Npc.Area.Count;
                    }
                }
                InventoryItemEventArgs inventoryItemEventArgs = new InventoryItemEventArgs() { Count = 0 };
                PlayData.OnEvent(BattleEventType.StolenInventory, inventoryItemEventArgs);
                int myStealKnowledge = inventoryItemEventArgs.Count;
                // Steal knowledge from the StolenInventory event is capped at the item's steal
                // value.
                myStealKnowledge = myStealKnowledge > price ? price : myStealKnowledge;
                var formula = Data.Get<FormulaItem>("fm_steal");
                // Without the fm_steal formula the value stays 0.
                if (formula != null)
                {
                    theft_value = formula.Evaluate
                       (
                         new Dictionary<string, int>()
                         {
                            { "stealPrice" ,price},
                            { "myLevel" ,myLevel},
                            { "enemyLevel",enemyLevel},
                            { "wearing" ,wearing},
                            { "stolen",stolen},
                            { "friendship" ,friendship},
                            { "myStealKnowledge" ,myStealKnowledge}
                         }
                       );
                }

                // Tested before clamping, so any non-zero raw result, even a negative one, counts
                // as stealable.
                if (theft_value != 0)
                {
                    IsProbabilityZero = false;
                }

                // Clamped to 0 to 100, then floored below: 150 becomes 100, and 37.8 becomes 37.
                theft_value = theft_value > 100 ? 100 : theft_value;
                theft_value = theft_value < 0 ? 0 : theft_value;
            }

            // A null item still adds an entry of 0.
            itemProbabilitys.Add(Mathf.FloorToInt(theft_value));
        }

        void ExitSteal()
        {

            //偷竊動畫如果被中斷的時候
            //偷竊聲音停止
            StealSound.Stop();

            //如果有人被動畫被中斷就會回到原始朝向
            if (noticeEntity != null && isTalkEnd)
            {
                // The NPC is turned back to its saved rotation only after the notice talk has
                // ended.
                var npc = noticeEntity.GetComponent<NpcObjectComponent>();
                npc.Object.transform.rotation = noticeFace;
                isTalkEnd = false;
            }

            //移除加入清單的裝備
            RemoveEquip();

            //偷竊機率檢測終了
            isTimerOver = isFinish = true;

            // Turns back on the dialog billboards that OnEnable switched off.
            var message = new ArtemisSystemArgs(typeof(Fenratro.Features.DialogBillboardSystem), true);
            EventRouter.Send(message);
        }

        void ShowUIHint(HintType hintType)
        {
            // Shows the hint and ends the attempt at once.
            EventRouter.Send(new HintEventArgs() { Type = hintType });
            ExitSteal();
        }

        void SuccessSteal(int index)
        {
            //1.整理道具欄
            bool find = false;
            InventoryEx item = nearestInventory[index];
            // Indices at or past count are equipment: with count 3, index 4 clears the equip slot
            // holding the same ItemId instead of removing the item from the bag.
            if (index > count - 1)//物品表一開始的數量
            {//代表已經換掉的
                var list = characterData.Equip;
                foreach (var obj in list)
                {
                    if (obj.Value != null && obj.Value.ItemId == item.ItemId)
                    {
                        list[obj.Key]=null;
                        find = true;
                        break;
                    }
                }
            }
            // The appended equipment entry itself is removed later by RemoveEquip.
            if (!find)
            {
                nearestInventory.Remove(item, 1);
            }
            //2.成功偷取
            item.Stolen = true;
            item.IsNew = true;
            // One unit of the item goes through an InventoryAction in Add mode.
            new InventoryAction()
            {
                itemEx = item,
                count = 1,
                state = Flow.SetFlagAction.Method.Add
            }.GetValue();

            //3.NPC整體友好度變差
            PlayData.Player.AddProperty(CharacterProperty.Moral, -5);

            //4.成就紀錄設定
            Game.Achievement.SetFlag(AchievementMode.OneGame, GameConfig.AchievementTitle + "StealSuccess");
            Game.Achievement.SetFlag(AchievementMode.Total, GameConfig.TotalAchievementTitle + "StealSuccess");

            //5.被偷的次數+1
            nearestCulling.Npc.Flag["f_Stolen"] += 1;

            //6.當天內不能偷竊
            nearestCulling.Npc.Flag["f_TodayDontSteal"] = 1;
            // Blocks further stealing from this NPC; the action registered with the time system
            // under its id sets the flag back to 0.
            var stealAction = new SetNpcFlagAction()
            {
                npcId = nearestCulling.Npc.Id,
                flagName = "f_TodayDontSteal",
                value = 0,
                method = Flow.SetFlagAction.Method.Assign
            };
            this.Time.Register(nearestCulling.Npc.Id, stealAction, 1, 0);

            //7.如果有關聯的對話事件，劇情觸發。
            var interactive = nearestEntity?.GetComponent<InteractiveComponent>();
            // A linked story event may react to the success before the attempt closes.
            interactive?.OnStealSuccess();

            ExitSteal();
        }

        void FailSteal(string npcId, Entity entity)
        {
            //偷竊聲音停止
            //偷竊被發現的聲音

            StealSound.Stop();
            NoticeSound.PlayOnce();

            //偷竊動畫被中斷
            //NPC目光瞬間對向偷竊者，回到原來的樣子
            fsm.animation.Steal = false;
            var nearestNpc = entity?.GetComponent<NpcObjectComponent>();
            // Keeps the earlier saved rotation when the NPC has no object.
            noticeFace = nearestNpc?.Object != null ? nearestNpc.Object.transform.rotation : noticeFace;

            if (nearestNpc?.Npc != null)
            {
                // Only an NPC in Normal status pauses its schedule and turns to face the player
                // over 0.2 seconds.
                if (nearestNpc.Npc.CurrentStatus == NpcStatus.Normal)
                {
                    nearestNpc?.PauseScheduler();//先暫停
                    FaceToPlayerAction act = new FaceToPlayerAction();
                    act.mode = ObjectMode.Npc;
                    act.objectId = npcId;
                    act.duration = 0.2f;
                    act.type = FaceType.Face;
                    act.Start();

                }
            }


            //文字框訓示後，行動停止的浮遊物架到最近的NPC頭顶，時間秒數
            StealNoticeBillboardComponent stealNoticeBillboardComponent = new StealNoticeBillboardComponent(0);
            // The billboard goes on the noticing NPC, which FailCallBack and ExitSteal later act
            // on.
            entity.AddComponent(stealNoticeBillboardComponent);
            noticeEntity = entity;

            // The EmptyController stays on the input stack until FailCallBack pops it one second
            // later.
            new Timer(1, FailCallBack).Start();
            emptyController = new EmptyController();
            Game.Input.Push(emptyController);
        }


        void FailCallBack()
        {
            StealNoticeBillboardComponent charComponent = noticeEntity?.GetComponent<StealNoticeBillboardComponent>();
            if (charComponent != null)
            {
                // Artemis removes components by type, so the type is looked up first.
                Artemis.ComponentType componentTypeManager = Artemis.Manager.ComponentTypeManager.GetTypeFor(charComponent.GetType());
                this.noticeEntity.RemoveComponent(componentTypeManager);
            }
            Game.Input.Pop(emptyController);

            //被發現時敵對「地區」-1。扣完地區的名聲後，會自動按比例在面板上扣「全域」名聲。
            if (nearestCulling.Npc.Area.HasData())
            {

                // Each of the target's areas, except Area.無, loses 1 friendliness if the player
                // has an entry for it.
                foreach (var area in nearestCulling.Npc.Area)
                {
                    if (area == Area.無)
                        continue;
                    if (PlayData.AreaFriendly.ContainsKey(area))
                    {
                        PlayData.AreaFriendly[area] -= 1;
                    }
                }
            }


            //7.成就紀錄設定
            Game.Achievement.SetFlag(AchievementMode.OneGame, GameConfig.AchievementTitle + "StealFail");
            Game.Achievement.SetFlag(AchievementMode.Total, GameConfig.TotalAchievementTitle + "StealFail");

            //互動判斷
            //劇情判定後離開
            if (noticeEntity?.GetComponent<InteractiveComponent>() != null && !noticeEntity.GetComponent<InteractiveComponent>().OnStealFail())
            {
                //4.NPC提示訊息 (不是劇情觸發時才有)
                string message = Data.Get<StringTableItem>("TalkStealNotice").StringValue;
                // The notice talk plays only when the NPC has an InteractiveComponent whose
                // OnStealFail returns false; otherwise the attempt ends right away.
                string entityId = noticeEntity.GetComponent<NpcObjectComponent>().Npc.Id;
                NpcTalkItem npcTalkItem = new NpcTalkItem() { Id = "Steal" };
                npcTalkItem.TalkID = entityId;
                npcTalkItem.Message = message;
                
                npcTalkItem.Animations.Clear();


                EventRouter.Send(new TalkEventArgs
                {
                    TalkItem = npcTalkItem,
                    CallBack = () =>
                    {
                        // Marks the talk as over so that ExitSteal restores the NPC's facing.
                        isTalkEnd = true;
                        ExitSteal();
                    }
                }, buffered: false);
            }
            else
            {
                ExitSteal();
            }
        }

        void RemoveEquip()
        {
            if (nearestInventory == null)
                return;
            // Nothing was appended if the target had no equipment.
            if (!this.equippingItem.HasData())
                return;
            foreach (var itemEx in equippingItem)
            {
                // Removes one unit for each equipped item, leaving the inventory with only its bag
                // contents.
                var itemSearch = nearestInventory.Find(i => i.IsTheSame(itemEx));
                if (itemSearch != null)
                {
                    nearestInventory.Remove(itemSearch, 1);
                }
            }
        }

        /// <summary>
        /// Jump cancels the attempt by moving to the MOVE state; OnDisable then runs ExitSteal if
        /// it has not run.
        /// </summary>
        internal override void OnKeyDown(InputEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Jump:
                    SendEvent("MOVE");
                    break;
            }
        }
    }
}
