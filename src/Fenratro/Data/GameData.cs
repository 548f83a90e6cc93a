/*
 * Holds the state of one playthrough, which is saved and loaded through both JSON and MessagePack;
 * members marked JsonIgnore/IgnoreMember are left out of both. It also links live game objects to
 * that state. SetPlayer, which CreatePlayer calls, attaches handlers to the player's data,
 * properties, skill tree and talents, and those handlers turn changes into hint events,
 * achievement flags and teammate dialogs. Timed per-character buffs are kept in NormalBuffers.
 * When a buff's remaining time drops to zero or below, its ValueChanged handler reverses the
 * buff's property effect and drops the entry. The AreaFriendly and NormalBuffers handlers are
 * attached only by the bool constructor or after deserialization, so they bind to the collections
 * that Init creates.
 */
using Artemis.Blackboard;
using Fenratro.Animation;
using Fenratro.Battle;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.FSM.Player;
using Fenratro.Flow;
using Fenratro.Utility;
using Fenratro.Features.Wearing;
using MessagePack;
using MessagePack.Formatters;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fenratro.Data
{
    using Converter;

    /// <summary>
    /// Implements the MessagePack callback receiver, so OnAfterDeserialize runs after a MessagePack
    /// load. The JSON path reaches the same method through the [OnDeserialized] hook further down.
    /// </summary>
    [Serializable]
    public class GameData : ISimpleSaveData, IMessagePackSerializationCallbackReceiver
    {
        [IgnoreMember, JsonIgnore]
        public const string HeaderMarker = "TitleSave";

        /// <summary>
        /// Excluded from both serializers, so ModName and ModId are not carried through a save and
        /// start empty on a freshly constructed object.
        /// </summary>
        [IgnoreMember, JsonIgnore]
        public string ModName { get; set; } = string.Empty;

        [IgnoreMember, JsonIgnore]
        public string ModId { get; set; } = string.Empty;

        /// <summary>
        /// Init resets this to null as well, so a new game starts without a screenshot.
        /// </summary>
        [DisplayName("遊戲截圖")]
        public string ScreenShot { get; set; } = null;

        [DisplayName("遊戲截圖尺寸")]
        public Vector2 ScreenShotSize { get; set; } = Vector2.zero;

        [DisplayName("總遊戲時間")]
        public TimeSpan TotalTime { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Not saved. Init sets it to the moment the object is constructed, so after a load it
        /// marks the load time rather than the original start.
        /// </summary>
        [JsonIgnore, IgnoreMember]
        public DateTime StartTime { get; set; } = DateTime.Now;

        [DisplayName("遊戲進行天數")]
        public int DaysFromBeginning { get; set; } = 0;

        [DisplayName("遊戲世界時間")]
        public DateTime GameWorldTime { get; set; } = GameConfig.DefaultWorldTime;

        /// <summary>
        /// Wraps the private _playerPosition field. The initializer's Vector3.zero is replaced by
        /// GameConfig.PlayerPosition when the constructor runs Init.
        /// </summary>
        public Vector3 PlayerPostioion {
            get => _playerPosition;
            set => _playerPosition = value;
        }

        public float PlayerDirection { get; set; } = 0.0f;

        /// <summary>
        /// The empty initializer is overwritten by Init with a fixed mapping id, so a new game
        /// never keeps the empty value.
        /// </summary>
        public string PlayerAnimationMapping { get; set; } = string.Empty;

        public Vector3 RelativeCameraPosition { get; set; } = Vector3.zero;

        /// <summary>
        /// Goes through Player to _player, so it throws a NullReferenceException until SetPlayer
        /// has stored a player.
        /// </summary>
        [JsonIgnore, IgnoreMember]
        public Inventory PlayerInventory => Player.Inventory;

        /// <summary>
        /// Read by SetPlayer. When this is null, GameConfig.PlayerSurname is used instead, and
        /// PlayerName falls back to GameConfig.PlayerName in the same way.
        /// </summary>
        public string PlayerSurname { get; set; }

        public string PlayerName { get; set; }

        [JsonIgnore, IgnoreMember]
        public Character Player => _player.Character;

        [DisplayName("玩家現在所在區域")]
        public string PlayerAreaId { get; set; } = "ar88888";

        public EventBasedList<TimeToken> TimeTokens { get; set; } = new EventBasedList<TimeToken>();

        public List<string> RumorDontRepearing = new List<string>();

        public QuestData Quest { get; set; } = new QuestData();

        public HearsayData Hearsay { get; set; } = new HearsayData();

        /// <summary>
        /// Uses custom converters for both JSON and MessagePack. Init replaces the instance, so
        /// handlers must be attached after Init, as the bool constructor and OnAfterDeserialize do.
        /// </summary>
        [JsonConverter(typeof(EnumArrayJsonConverter<EventBasedEnumArray<Area, int>, Area, int>))]
        [MessagePackFormatter(typeof(EnumArrayFormatter<Area, int, EventBasedEnumArray<Area, int>>))]
        public EventBasedEnumArray<Area, int> AreaFriendly { get; set; } = new EventBasedEnumArray<Area, int>();

        /// <summary>
        /// 無視道德與陰陽的移動
        /// </summary>
        public List<string> AvailableTeleporters { get; set; } = new List<string>();

        /// <summary>
        /// 開啟後的暱稱
        /// </summary>
        public List<string> AvailableNicknames { get; set; } = new List<string>();

        /// <summary>
        /// 已獲得的成就
        /// </summary>
        public List<string> AvailableAchievement { get; set; } = new List<string>();

        /// <summary>
        /// Key = 活動編號
        /// Value = 不執行進度的Flag
        /// </summary>
        public Dictionary<string, List<string>> DisabledAchievementFlags { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Inside this class it is still read as this.Character[id] to resolve buff owners.
        /// OnAfterDeserialize treats a null lookup as an owner that no longer exists.
        /// </summary>
        [Obsolete("請不要直接從這裡取存 Character Data，應該透過 Game.Character 來取存")]
        /// <summary>
        /// 存取 Player 與 Team Character Data
        /// </summary>
        public CharacterDictionary Character { get; set; } = new CharacterDictionary();

        /// <summary>
        /// Npc實體的存檔資料，Key = 場景名稱
        /// </summary>
        public Dictionary<string, List<EntitySaveData>> NpcEntitiesSaveData { get; set; } = new Dictionary<string, List<EntitySaveData>>();

        /// <summary>
        /// EventCube整體實體的存檔資料，Key = 移除事件 ID
        /// </summary>
        public Dictionary<string, List<EntitySaveData>> EventCubeEntitiesSaveData { get; set; } = new Dictionary<string, List<EntitySaveData>>();

        /// <summary>
        /// ---- 經驗值載具 ----
        /// 計算隊伍一方的最低等級和最高等級所產生的值域，來決定擷取多少比例的戰鬥經驗值並轉換成武功熟練度
        /// ---------1-------- 
        /// 0 <= 值域 < 50 ，經驗值的擷取比例為 25 %，超過的部份換成銀兩
        /// ---------2--------
        /// 50 <= 值域  ，經驗值的擷取比例為 10 %，超過的部份換成銀兩
        /// </summary>
        public int SkillExpDistributionLevel { get; set; } = 0;

        /// <summary>
        /// 0 <= x <= 1
        /// </summary>
        public float SkillExpDistributionRate { get; set; } = 0.25f;

        /// <summary>
        /// Init replaces this list with a new empty one.
        /// </summary>
        public List<string> Teammates = new List<string>();

        public List<string> SelectedTalk = new List<string>();

        public Dictionary<string, int> Flag = new Dictionary<string, int>();

        /// <summary>
        /// Saved with the game, unlike the two pending flags below, which are excluded from both
        /// serializers and start false.
        /// </summary>
        public Queue<(string characterId, string talkId)> PendingTalkItemId { get; set; }
          = new Queue<(string characterId, string talkId)>();

        [JsonIgnore, IgnoreMember]
        public bool IsPendingSaveGame { get; set; } = false;

        [JsonIgnore, IgnoreMember]
        public bool IsPendingTalk { get; set; } = false;

        public bool TimeFreezed { get; set; } = false;

        private Vector3 _playerPosition = Vector3.zero;

        /// <summary>
        /// Set only by SetPlayer. It is the object whose events this class listens to, so swapping
        /// it must go through SetPlayer to move the handlers.
        /// </summary>
        [JsonIgnore, IgnoreMember]
        private CharacterData _player;

        /// <summary>
        /// Built in Init around luaEvent, so scripts added here and OnEvent share the same event
        /// array.
        /// </summary>
        [JsonIgnore, IgnoreMember]
        private BattleBufferDictionary buffer;

        /// <summary>
        /// Only ever grows, so NewInvenotyNo never reuses a lower number that is missing from
        /// inventoryNoList.
        /// </summary>
        private int inventoryNo = 1;

        /// <summary>
        /// Advances the counter past every number already in inventoryNoList, records the first
        /// free one and returns it. For example, with the list {1, 2, 4} and the counter at 1, the
        /// call returns 3. The next call skips 3 and 4 and returns 5.
        /// </summary>
        public int NewInvenotyNo()
        {
            while (inventoryNoList.Exists(no => no == inventoryNo))
            {
                inventoryNo++;
            }
            inventoryNoList.Add(inventoryNo);
            return inventoryNo;
        }

        /// <summary>
        /// Key is a character id; value is the buff item id, the remaining time and the favorite
        /// flag. Init assigns it. A remaining time of 0 or less marks the buff as ended. The -99
        /// written by AddNormalBuffer falls below -50, which suppresses the disappearance hint.
        /// </summary>
        public EventBasedDictionary<string, (string buffItemId, int remainTime, bool isFavorite)> NormalBuffers;

        public Dictionary<string, AlchemyType> NewFormulas = new Dictionary<string, AlchemyType>();

        public List<string> NewAchievements { get; set; } = new List<string>();

        /// <summary>
        /// 所有隊友的怪病列表
        /// Key = 隊友角色ID
        /// Value = 怪病戰鬥開始前要檢查的回合數
        /// </summary>
        public Dictionary<string, int> WaitForBehaviorCheckList = new Dictionary<string, int>();

        public GameDifficulty Difficulty { get; set; } = GameDifficulty.Normal;

        public Vector3 TaggedPosition { get; set; } = new Vector3(5000, 5000);

        // key = Character
        //Value => J00001_he_feiyan = "SkillTree029_002"
        //          J00001_player = none
        public Dictionary<string, string[]> SkillShortcut { get; set; } = new Dictionary<string, string[]>();

        // key = Character,Value = SkillTreeID
        public Dictionary<string, string> SkillCounter { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Field initializers run before the constructor body, so this array already exists when
        /// Init passes it to the BattleBufferDictionary.
        /// </summary>
        [JsonIgnore, IgnoreMember]
        private readonly EnumArray<BufferOrder, LuaBattleEvent> luaEvent = new EnumArray<BufferOrder, LuaBattleEvent>();

        // 避免盒子坍塌所做的序號系統
        public List<int> inventoryNoList = new List<int>();

        /// <summary>
        /// Attaches no handlers, so property changes made during Init or a new-game setup do not
        /// raise hints or achievement updates.
        /// </summary>
        public GameData()
        {
            // 避免前期就進行事件觸發，導致難以除錯，所以合成事件掛後面做
            // 而且 NewGame 也是透過這個函式，影響還是最小
            Init();
        }
        /// <summary>
        /// Runs the parameterless constructor first, so Init has created AreaFriendly and
        /// NormalBuffers before the handlers are attached. Attaching them earlier would bind them
        /// to instances that Init then replaces.
        /// </summary>
        public GameData(bool withEvent) : this()
        {
            AreaFriendly.ValueChanged += AreaFriendly_ValueChanged;

            NormalBuffers.ValueChanged += Buffers_ValueChanged;
        }

        /// <summary>
        /// Detaches the handlers from the player data and from AreaFriendly when the object is
        /// collected. _player is checked because no player may ever have been set.
        /// </summary>
        ~GameData()
        {
            // _player 可能已經反序列化完成了，但是 GC 還沒運作，所以必須檢查 Event 是 null
            if (_player != null)
            {
                _player.Data.ValueChanged -= PlayerData_ValueChanged;
            }
            AreaFriendly.ValueChanged -= AreaFriendly_ValueChanged;
        }

        /// <summary>
        /// Resets the new-game defaults and replaces most collections. AvailableNicknames and
        /// SkillCounter are added to rather than replaced. SkillCounter.Add would throw if the
        /// player tag were already present, so this relies on running against the fresh
        /// dictionaries created by the initializers.
        /// </summary>
        private void Init()
        {
            ScreenShot = null;
            TotalTime = TimeSpan.Zero;
            StartTime = DateTime.Now;
            GameWorldTime = GameConfig.DefaultWorldTime;
            Quest = new QuestData();
            Hearsay = new HearsayData();
            PlayerPostioion = GameConfig.PlayerPosition;
            PlayerDirection = 0.0f;
            PlayerAnimationMapping = "a00012";
            RelativeCameraPosition = Vector3.zero;
            AvailableTeleporters = new List<string>();
            AvailableNicknames.Add("defaultNickname");
            AvailableAchievement = new List<string>();
            DisabledAchievementFlags = new Dictionary<string, List<string>>();
            Teammates = new List<string>();
            AreaFriendly = new EventBasedEnumArray<Area, int>();
            SkillCounter.Add(GameConfig.PlayerTag, "SkillTree000_000");
            IsPendingSaveGame = false;
            buffer = new BattleBufferDictionary(luaEvent);
            NormalBuffers = new EventBasedDictionary<string, (string, int, bool)>();
        }

        /// <summary>
        /// Forwards only to the BufferOrder.Zero slot of the shared array. When that slot is empty,
        /// the event is dropped. The skill and talent handlers below raise their events through
        /// here.
        /// </summary>
        public void OnEvent(BattleEventType type, params object[] args)
        {
            luaEvent[BufferOrder.Zero]?.OnEvent(type, args);
        }

        /// <summary>
        /// A null script is ignored. Otherwise its LuaCode goes through the string overload's
        /// checks.
        /// </summary>
        public void AddLuaEvnet(string characterId, ILuaScript lua)
        {
            if (lua is null)
                return;
            AddLuaEvnet(characterId, lua.LuaCode);
        }

        /// <summary>
        /// Adds a script only if the character has none yet and the code is not empty. A second
        /// call for the same character keeps the first script, so replacing one needs
        /// RemoveLuaEvnet first.
        /// </summary>
        public void AddLuaEvnet(string characterId, string lua)
        {
            if (!buffer.ContainsKey(characterId)
                && !lua.IsNullOrEmpty())
            {
                var b = new BattleBuffer(characterId, lua);
                buffer.Add(b);
            }
        }

        /// <summary>
        /// Adds the buffer directly, without the duplicate and empty checks of the string overload.
        /// </summary>
        public void AddLuaEvnet(BattleBuffer b)
        {
            buffer.Add(b);
        }

        /// <summary>
        /// An id with no stored buffer is a no-op.
        /// </summary>
        public void RemoveLuaEvnet(string characterId)
        {
            if (buffer.ContainsKey(characterId))
            {
                buffer.Remove(characterId);
            }
        }

        /// <summary>
        /// The time token is keyed as characterId_itemId, so a buff item "f2" on character "c1" is
        /// looked up as "c1_f2". Buffers_ValueChanged calls this when a character's buff item id
        /// changes.
        /// </summary>
        public void UnregisterNormalBuffer(string characterId, string itemId)
        {
            var ts = Game.Time;
            var token = ts.GetTimeToken($"{ characterId }_{ itemId }");
            ts.Unregister(token);
        }

        /// <summary>
        /// Writing a remaining time of 0 is the value Buffers_ValueChanged treats as ended. The
        /// favorite flag written here is false, but the handler reverses the effect using the
        /// previous value's flag, so a favorite buff is still undone at double strength.
        /// </summary>
        public void TemmateRemove(string id)
        {
            if (!NormalBuffers.ContainsKey(id))
            {
                return;
            }
            var (buffItemId, remainTime, isFavorite) = NormalBuffers[id];
            NormalBuffers[id] = (buffItemId, 0, false);
        }

        /// <summary>
        /// A null item, or one with a non-positive trigger or total time, is ignored. This also
        /// keeps the later division by TriggerTime away from zero. An existing buff is first marked
        /// -99, so the handler reverses it and removes its entry without a hint before the new
        /// entry is added.
        /// </summary>
        public void AddNormalBuffer(Character character, NormalBufferItem item, bool isFavorite)
        {
            if (item is null)
                return;

            if (item.TriggerTime <= 0 || item.TotalTime <= 0)
                return;

            if (NormalBuffers.ContainsKey(character.Id))
            {
                NormalBuffers[character.Id] = (NormalBuffers[character.Id].buffItemId, -99, false);
            }

            // The action object is created but not stored here.
            new NormalBufferAction(character, item);
            NormalBuffers.Add(character.Id, (item.Id, item.TotalTime, isFavorite));
        }

        /// <summary>
        /// Returns null when the tagged player object, its ma00000 child or the state machine
        /// prefab is missing. Appearance and animator problems are only logged, and setup
        /// continues. In the prefab case, SetPlayer and the components have already been applied to
        /// the entity.
        /// </summary>
        public PlayerStateMachine CreatePlayer(Artemis.Entity entity, Character playerCharacter)
        {
            var playerInScene = GameObject.FindGameObjectWithTag(GameConfig.PlayerTag);
            if (playerInScene == null)
            {
                Logger.LogError($"找不到 Tag 為 { GameConfig.PlayerTag } 的物件 !!", "CreatePlayer");
                return null;
            }

            var ma = playerInScene.transform.Find("ma00000");
            if (ma == null)
            {
                Logger.LogError("找不到 ma00000 的物件 !!", "CreatePlayer");
                return null;
            }
            // The avatar component is added to the entity only when the appearance item is found.
            // SetPlayer therefore looks it up with a null-conditional call.
            var avatar = new AvatarComponent(ma.gameObject);

            var playerAppearance = Game.Data.Get<AppearanceItem>(GameConfig.PlayerAppearanceId);
            if (playerAppearance != null)
            {
                try
                {
                    entity.AddComponent<AvatarComponent>(avatar);
                    avatar.Apply(playerAppearance);
                }
                catch (Exception e)
                {
                    Logger.LogError("為主角套用外觀的過程中發生錯誤 !!", "CreatePlayer");
                    Logger.LogError(e, "CreatePlayer");
                }
            }
            else
            {
                Logger.LogError($"找不到 ID = { GameConfig.PlayerAppearanceId } 的 { nameof(AppearanceItem) } !!", "CreatePlayer");
            }

            var player = new CharacterData(playerCharacter);
            SetPlayer(entity, player);

            var overrideController = Game.Resource.Load<AnimatorOverrideController>("Characters/Animator/J2PlayerOverride2.overrideController");
            var animator = playerInScene.GetComponentInChildren<Animator>();
            if (overrideController && animator)
            {
                animator.runtimeAnimatorController = overrideController;
                entity.AddComponent<PlayerAnimationComponent>(new PlayerAnimationComponent(animator));
                animator.gameObject.AddComponentIfNotExist<AnimatorEventPlayer>(null);
            }
            else
            {
                Logger.LogError("主角套用動畫過程中錯誤 !!", "CreatePlayer");
            }

            // Copies the scene object's current position and facing into the entity, so the entity
            // starts where the scene placed the player.
            var positionComponent = new PositionComponent()
            {
                Position = playerInScene.transform.position,
                Forward = playerInScene.transform.forward
            };
            entity.AddComponent<PositionComponent>(positionComponent);

            Game.Culler.ReferenceTransform = playerInScene.transform;

            var playerStateMahine = Game.Resource.Load<GameObject>("FSM/PlayerStateMachine")?.Instantiate()?.GetComponent<PlayerStateMachine>();
            if (playerStateMahine == null)
            {
                Logger.LogError("建立主角狀態機發生錯誤 !!", "CreatePlayer");
                return null;
            }
            playerStateMahine.Player = playerInScene;
            return playerStateMahine;
        }

        /// <summary>
        /// Detaches every handler from the previous player before attaching them to the new one.
        /// Otherwise the old CharacterData would keep raising hints and flags. The achievement
        /// baselines are seeded last, from the new player's values.
        /// </summary>
        public void SetPlayer(Artemis.Entity playerEntity, CharacterData player)
        {
            if (_player != null)
            {
                _player.Data.ValueChanged -= PlayerData_ValueChanged;
                _player.Character.PropertyChanged -= Character_PropertyChanged;

                _player.SkillTree.SkillLearned -= SkillTree_SkillLearned;
                _player.TalentData.TalentLearned -= TalentData_TalentLearned;
            }

            player.Data.ValueChanged += PlayerData_ValueChanged;
            player.Character.PropertyChanged += Character_PropertyChanged;
            player.SkillTree.SkillLearned += SkillTree_SkillLearned;
            player.TalentData.TalentLearned += TalentData_TalentLearned;

            playerEntity.AddComponent<CharacterData>(player);
            playerEntity.GetComponent<AvatarComponent>()?.SetCharacterData(player.Character);
            player.SurName = PlayerSurname ?? GameConfig.PlayerSurname;
            player.Name = PlayerName ?? GameConfig.PlayerName;
            player.AppearanceID = GameConfig.PlayerAppearanceId;
            _player = player;

            InitPlayerAchievements(player);
        }

        /// <summary>
        /// Subtracts count from every remaining time. Writes are deferred until after the loop so
        /// the dictionary is not changed while it is enumerated. For example, with 10 and 3
        /// remaining and count 5, the first becomes 5. The second reaches -2, which is written as 0
        /// rather than -2, so the handler still shows its disappearance hint.
        /// </summary>
        public void SetAllNormalBufferValue(int count)
        {
            if (NormalBuffers.HasData())
            {
                List<string> zeroList = new List<string>();
                Dictionary<string, (string buffItemId, int remainTime, bool isFavorite)> temp = new Dictionary<string, (string buffItemId, int remainTime, bool isFavorite)>();
                foreach (var item in NormalBuffers)
                {
                    int remainTime = item.Value.remainTime - count;
                    if (remainTime <= 0)
                    {
                        // 移除該狀態
                        zeroList.Add(item.Key);
                        continue;
                    }
                    temp.Add(item.Key, (item.Value.buffItemId, remainTime, item.Value.isFavorite));
                }

                // Ended buffs are written before the survivors. Each such write can remove its
                // entry through Buffers_ValueChanged.
                foreach (var key in zeroList)
                {
                    var (buffItemId, remainTime, isFavorite) = NormalBuffers[key];
                    NormalBuffers[key] = (buffItemId, 0, isFavorite);
                }

                // Survivors keep the same item id and a positive time, so the handler returns
                // before touching any effect.
                foreach (var item in temp)
                {
                    NormalBuffers[item.Key] = item.Value;
                }
            }
        }

        [OnDeserializing]
        internal void BeforeDeserialize(StreamingContext context)
        {

        }

        /// <summary>
        /// The JSON path calls the same routine that MessagePack's callback uses, so both load
        /// paths end in the same state.
        /// </summary>
        [OnDeserialized]
        internal void AfterDeserialize(StreamingContext context)
        {
            OnAfterDeserialize();
        }

        public void OnBeforeSerialize()
        {
        }
        /// <summary>
        /// Attaches the handlers to the freshly loaded collections. It then re-applies each saved
        /// buff's effect, except for buffs whose owner is no longer in Character or whose item can
        /// no longer be found. Those keys are collected and removed only after the loop ends.
        /// </summary>
        public void OnAfterDeserialize()
        {
            AreaFriendly.ValueChanged += AreaFriendly_ValueChanged;
            NormalBuffers.ValueChanged += Buffers_ValueChanged;
            var removeBuffKeys = new List<string>();
            if (NormalBuffers.HasData())
            {
                foreach (var item in NormalBuffers)
                {
                    if (this.Character[item.Key] == null)
                    {
                        removeBuffKeys.Add(item.Key);
                        continue;
                    }

                    var normalBufferItem = Game.Data.Get<NormalBufferItem>(item.Value.buffItemId);
                    if (normalBufferItem == null)
                    {
                        removeBuffKeys.Add(item.Key);
                        continue;
                    }
                    // Re-applies the effect as an addition, counted from the saved remaining time.
                    // With TotalTime 30, TriggerTime 10 and 15 remaining, this is ceil(15/10) = 2
                    // triggers.
                    NormalBufferValue(item.Key, false, item.Value.isFavorite);
                }

                if (removeBuffKeys.HasData())
                {
                    removeBuffKeys.ForEach(id => { NormalBuffers.Remove(id); });
                }
            }
        }

        /// <summary>
        /// Responds only to entries that still exist. A change of buff item unregisters the old
        /// item's time token. Any remaining time above zero stops there.
        /// </summary>
        private void Buffers_ValueChanged(string characterId, (string, int, bool) last, (string, int, bool) current)
        {
            //在miscService.NewGame啟動的時候，可能會因為this.NormalBuffers尚未完成賦值而吐出NullErrorReference
            if (!NormalBuffers.ContainsKey(characterId))
                return;

            if (last.Item1 != current.Item1)
            {
                UnregisterNormalBuffer(characterId, last.Item1);
            }

            // last != current 且 current Value <= 0，對效果進行減值

            if (current.Item2 > 0)
                return;

            // The effect is reversed before the entry is removed, because NormalBufferValue does
            // nothing for a key that is no longer present. It uses the previous value's favorite
            // flag.
            NormalBufferValue(characterId, true, last.Item3);

            // 移除進度低於 0 且 不等於 -99 的狀態
            NormalBuffers.Remove(characterId);

            // The -99 replacement marker stops here, so swapping one buff for another shows no
            // disappearance hint, while an expiry at 0 does show one.
            if (current.Item2 < -50)
                return;

            var name = this.Character[characterId].SurName + this.Character[characterId].Name;

            // When the item can no longer be found, the hint falls back to showing the raw item
            // id.
            var normalBuffItem = Game.Data.Get<NormalBufferItem>(current.Item1);
            Game.Event.Send(new HintEventArgs()
            {
                Type = HintType.FoodBufferDisappeared,
                StringName = name,
                Value = normalBuffItem == null ? current.Item1 : normalBuffItem.Name
            });
        }

        /// <summary>
        /// Multiplies each property amount by the number of triggers and doubles the result for a
        /// favorite buff. HP, MP, Poisoned, Injured and Wounded are left out. Callers make sure the
        /// owner exists in Character.
        /// </summary>
        private void NormalBufferValue(string characterId, bool isSub, bool isFavorite)
        {
            // 被別人頂掉後不算值
            if (!NormalBuffers.ContainsKey(characterId))
                return;
            var (normalBufferItemId, remainTime, _) = NormalBuffers[characterId];
            var normalBufferItem = Game.Data.Get<NormalBufferItem>(normalBufferItemId);
            var character = this.Character[characterId];

            if (normalBufferItem == null)
                return;

            if (normalBufferItem.Property != null)
            {
                int recycle;
                // An ended buff (0 or less) or an untouched one (still at TotalTime) counts every
                // trigger. Otherwise only the elapsed part counts, and a partly elapsed interval
                // is rounded up to a full trigger. With TotalTime 30 and TriggerTime 10, that
                // gives 3 in the first case.
                if (remainTime <= 0 || remainTime == normalBufferItem.TotalTime)
                {
                    recycle = Mathf.CeilToInt((float)normalBufferItem.TotalTime / normalBufferItem.TriggerTime);
                }
                else
                {
                    recycle = Mathf.CeilToInt((float)(normalBufferItem.TotalTime - remainTime) / normalBufferItem.TriggerTime);
                }

                foreach (var kv in normalBufferItem.Property)
                {
                    if (kv.Key == CharacterProperty.HP
                        || kv.Key == CharacterProperty.MP
                        || kv.Key == CharacterProperty.Poisoned
                        || kv.Key == CharacterProperty.Injured
                        || kv.Key == CharacterProperty.Wounded)
                    {
                        continue;
                    }

                    // With an amount of 2, two triggers and the favorite flag set, the result is 2
                    // × 2 = 4, doubled to 8. When isSub is true it is -8.
                    var value = isSub ? -kv.Value * recycle : (kv.Value * recycle);
                    if (isFavorite)
                    {
                        value *= 2;
                    }

                    character.AddProperty(kv.Key, value, true);
                }
            }
        }

        /// <summary>
        /// Reacts only to Level. A distribution level of 0 leaves the rate alone. Level 1 takes the
        /// low end of the character's range, and any other positive level takes the upper end.
        /// </summary>
        private void Character_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            Character character = sender as Character;
            switch (e.PropertyName)
            {
                case "Level":
                    {
                        if (SkillExpDistributionLevel > 0)
                        {
                            var range = character.GetExpDistrubuteRange();
                            if (SkillExpDistributionLevel == 1)
                            {
                                SkillExpDistributionRate = range.lowRange;
                            }
                            else
                            {
                                SkillExpDistributionRate = range.upRange;
                            }
                        }

                        // Passes the level minus the baseline stored on the blackboard. With a
                        // baseline of 5 and a new level of 8, the flag receives 3. The timed flag
                        // below is computed the same way from its own baseline.
                        var flagName = $"{ GameConfig.AchievementTitle }Level";
                        var preValue = Game.Blackboard.GetEntry<int>(flagName);
                        var value = character.Level - preValue;
                        Game.Achievement.SetFlag(AchievementMode.OneGame, flagName, value);

                        var timedFlagName = $"{ GameConfig.TimedAchievementTitle }Level";
                        var timedPreValue = Game.Blackboard.GetEntry<int>(timedFlagName);
                        var timedValue = character.Level - timedPreValue;
                        Game.Achievement.SetFlag(AchievementMode.OneGame, timedFlagName, timedValue);
                        break;
                    }
            }
        }

        /// <summary>
        /// The work runs 0.1 seconds later on a timer. The flag is set only when the expert-skill
        /// count has risen above its blackboard baseline.
        /// </summary>
        private void SkillTree_SkillLearned(string skillId)
        {
            new Utility.Timer(0.1f, () =>
            {
                OnEvent(BattleEventType.LearnSkill, skillId);

                var flagName = $"{ GameConfig.AchievementTitle}LearnSkill";
                var preValue = Game.Blackboard.GetEntry<int>(flagName);
                var value = Game.PlayData.Player.SkillTree.GetExpertSkillCount() - preValue;
                if (value > 0)
                {
                    Game.Achievement.SetFlag(AchievementMode.OneGame, flagName, value);
                }
            }).Start();
        }

        private void TalentData_TalentLearned(string nodeId)
        {
            OnEvent(BattleEventType.LearnTalent, nodeId);

            // Only the first character of the node id is parsed. If it is not a digit, TryParse
            // yields 0.
            int.TryParse(nodeId.Substring(0, 1), out int learnedTalentId);
            if (!learnedTalentId.Between(0, 5, true))
                return;
            var achievementFlagName = $"{ GameConfig.AchievementTitle }TalentType{ learnedTalentId }";
            Game.Achievement.SetFlag(AchievementMode.OneGame, achievementFlagName, 1);
        }

        /// <summary>
        /// The difference is taken against the value the array holds while the event is raised, so
        /// it is non-zero only if that is still the previous value. For example, a stored 10 and a
        /// new 7 give -3. That sends an AreaFriendlyDown hint with "3", passes -3 to the flag for
        /// areas at or above 江湖散人, and asks every teammate for a Down dialog.
        /// </summary>
        private void AreaFriendly_ValueChanged(Area type, int now)
        {
            int diffValue = now - AreaFriendly[type];

            // Returning on no change means the None trigger type below is never sent.
            if (diffValue == 0)
                return;

            var hintArgs = new HintEventArgs();
            hintArgs.Type = (diffValue > 0 ? HintType.AreaFriendlyUp : HintType.AreaFriendlyDown);
            hintArgs.StringName = $"Area{(int)type}";
            hintArgs.Value = Mathf.Abs(diffValue).ToString();
            Game.Event.Send(hintArgs);


            if ((int)type >= (int)Area.江湖散人)
            {
                var flagName = $"{ GameConfig.AchievementTitle }Area{ (int)type }";
                Game.Achievement.SetFlag(AchievementMode.OneGame, flagName, diffValue);
            }


            foreach (var teammate in Game.Teammates.GetAllData<CharacterData>())
            {
                var triggerType = InteractTriggerType.None;
                if (diffValue > 0)
                    triggerType = InteractTriggerType.Up;
                else if (diffValue < 0)
                    triggerType = InteractTriggerType.Down;
                Game.Teammates.ShowInteractDialog(teammate.Id, InteractTriggerTime.AreaFriendlyChanged, triggerType, type);
            }
        }

        /// <summary>
        /// Builds at most one hint in the local function. Money, Madness, Moral, YinAndYang,
        /// Reputation and the Fight-to-Qinggong range each fill it. Any other property sets it to
        /// null, so no hint is sent. A zero difference counts as a decrease for both the method
        /// number and the generic hint type.
        /// </summary>
        private void PlayerData_ValueChanged(CharacterProperty type, Property property)
        {
            HintEventArgs hintArgs = new HintEventArgs();

            int diffValue = property.Diff;
            var method = (SetFlagAction.Method)(diffValue > 0 ? 0 : 1);
            var upDownType = (diffValue > 0 ? HintType.PropertyUp : HintType.PropertyDown);

            void actionHandler()
            {
                if (type == CharacterProperty.Money)
                {
                    hintArgs.Type = HintType.Money;
                    hintArgs.StateName = $"Method{(int)method}";
                    hintArgs.Value = Mathf.Abs(diffValue).ToString();
                    return;
                }
                if (type == CharacterProperty.Madness)
                {
                    hintArgs.Type = (diffValue > 0 ? HintType.MadnessUp : HintType.MadnessDown);
                    hintArgs.Value = Mathf.Abs(diffValue).ToString();

                    Logger.Log($"狂狷值{ (diffValue > 0 ? $"+{ diffValue }" : diffValue.ToString()) }");

                    // The current value, not the difference, goes to the good/bad counter pair.
                    // The Moral and YinAndYang branches below do the same.
                    var flagName1 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }Good";
                    var flagName2 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }Bad";
                    PropertyAchivementHandler(flagName1, flagName2, property.Value);
                    return;
                }
                if (type == CharacterProperty.Moral)
                {
                    hintArgs.Type = (diffValue > 0 ? HintType.MoralUp : HintType.MoralDown);
                    hintArgs.Value = Mathf.Abs(diffValue).ToString();

                    Logger.Log($"道德值{ (diffValue > 0 ? $"+{ diffValue }" : diffValue.ToString()) }");

                    var flagName1 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }Good";
                    var flagName2 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }Bad";
                    PropertyAchivementHandler(flagName1, flagName2, property.Value);
                    return;
                }
                if (type == CharacterProperty.YinAndYang)
                {
                    hintArgs.Type = (diffValue > 0 ? HintType.YinAndYangUp : HintType.YinAndYangDown);
                    hintArgs.Value = Mathf.Abs(diffValue).ToString();

                    Logger.Log($"陰陽值{ (diffValue > 0 ? $"+{ diffValue }" : diffValue.ToString()) }");

                    var flagName1 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }Good";
                    var flagName2 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }Bad";
                    PropertyAchivementHandler(flagName1, flagName2, property.Value);
                    return;
                }
                if (type == CharacterProperty.Reputation)
                {
                    hintArgs.Type = upDownType;
                    hintArgs.Value = Mathf.Abs(diffValue).ToString();
                    hintArgs.StringName = $"CharacterProperty{(int)type}";

                    Logger.Log($"聲望值{ (diffValue > 0 ? $"+{ diffValue }" : diffValue.ToString()) }");

                    var flagName = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }";
                    // Reputation and the Fight-to-Qinggong properties assign the current value
                    // outright instead of passing a difference.
                    Game.Achievement.AssignFlag(AchievementMode.OneGame, flagName, property.Value);
                    return;
                }
                if ((int)type >= (int)CharacterProperty.Fight && (int)type <= (int)CharacterProperty.Qinggong)
                {
                    hintArgs.Type = upDownType;
                    hintArgs.Value = Mathf.Abs(diffValue).ToString();
                    hintArgs.StringName = $"CharacterProperty{(int)type}";

                    var flagName = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)type }";
                    Game.Achievement.AssignFlag(AchievementMode.OneGame, flagName, property.Value);

                    // The Total-mode flag tracks the highest value ever reached, read from the
                    // stored player data.
                    var flagNameTotal = $"{ GameConfig.TotalAchievementTitle }CharacterProperty{ (int)type }";
                    AssignFlagIfValueBigger(flagNameTotal, _player.Data[type].Value);
                    return;
                }
                hintArgs = null;
            }

            actionHandler();
            if (hintArgs != null)
            {
                Game.Event.Send(hintArgs);
            }

            // Only Moral and Madness changes trigger teammate dialogs. The dialog uses Up or Down
            // by sign, and None when nothing changed.
            if (type.In(CharacterProperty.Moral, CharacterProperty.Madness))
            {
                var interactTriggerTime = type == CharacterProperty.Moral ? InteractTriggerTime.PlayerMoralChanged : InteractTriggerTime.PlayerMadnessChanged;
                var triggerType = InteractTriggerType.None;
                if (diffValue > 0)
                    triggerType = InteractTriggerType.Up;
                else if (diffValue < 0)
                    triggerType = InteractTriggerType.Down;

                foreach (var teammate in Game.Teammates.GetAllData<CharacterData>())
                {
                    Game.Teammates.ShowInteractDialog(teammate.Id, interactTriggerTime, triggerType);
                }
            }
        }

        /// <summary>
        /// Seeds the achievement baselines for a newly set player. A blackboard entry of 0 is
        /// treated as unset, so a baseline that really is 0 gets overwritten by the current value.
        /// Returns early when either the data or the blackboard is missing.
        /// </summary>
        private void InitPlayerAchievements(CharacterData data)
        {
            if (data == null)
                return;

            var board = Game.Blackboard;
            if (board == null)
                return;

            string flagName = string.Empty;

            flagName = $"{ GameConfig.AchievementTitle }Level";
            if (board.GetEntry<int>(flagName) == 0)
            {
                board.SetEntry<int>(flagName, data.Level);
            }

            flagName = $"{ GameConfig.TimedAchievementTitle }Level";
            if (board.GetEntry<int>(flagName) == 0)
            {
                board.SetEntry<int>(flagName, data.Level);
            }

            // Moral
            var moralValue = data.Data[CharacterProperty.Moral].Value;
            var flagName1 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)CharacterProperty.Moral }Good";
            var flagName2 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)CharacterProperty.Moral }Bad";
            PropertyAchivementHandler(flagName1, flagName2, moralValue);

            // Mardness
            var madnessValue = data.Data[CharacterProperty.Madness].Value;
            flagName1 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)CharacterProperty.Madness }Good";
            flagName2 = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)CharacterProperty.Madness }Bad";
            PropertyAchivementHandler(flagName1, flagName2, madnessValue);

            // Only properties in the Fight-to-Qinggong enum range are seeded, each with a baseline
            // and a running maximum.
            foreach (var item in data.Data)
            {
                if ((int)item.Key >= (int)CharacterProperty.Fight && (int)item.Key <= (int)CharacterProperty.Qinggong)
                {
                    flagName = $"{ GameConfig.AchievementTitle }CharacterProperty{ (int)item.Key }";
                    if (board.GetEntry<int>(flagName) == 0)
                    {
                        board.SetEntry<int>(flagName, item.Value.Value);
                    }

                    var flagNameTotal = $"{ GameConfig.TotalAchievementTitle }CharacterProperty{ (int)item.Key }";
                    AssignFlagIfValueBigger(flagNameTotal, item.Value.Value);
                }
            }

            // Only the first clicked talent node is checked. Its flag is set just once, when the
            // entry is still 0.
            var learnedTalentNode = data.TalentData.ClickedNodes.FirstOrDefault();
            if (!learnedTalentNode.IsNullOrEmpty())
            {
                int.TryParse(learnedTalentNode.Substring(0, 1), out int learnedTalentId);
                if (!learnedTalentId.Between(0, 5, true))
                    return;
                var achievementFlagName = $"{ GameConfig.AchievementTitle }TalentType{ learnedTalentId }";
                if (board.GetEntry<int>(achievementFlagName) == 0)
                {
                    Game.Achievement.SetFlag(AchievementMode.OneGame, achievementFlagName, 1);
                }
            }
        }

        /// <summary>
        /// Keeps one of the good/bad counters tracking the property's size and clears the other.
        /// With good at 0, bad at 4 and a value of 6, good receives 6 and bad receives -4. A value
        /// of 0 negates whichever counters are non-zero.
        /// </summary>
        private void PropertyAchivementHandler(string goodFlagName, string badFlagName, int propertyValue)
        {
            var goodValue = Game.Blackboard.GetEntry<int>(goodFlagName);
            var badValue = Game.Blackboard.GetEntry<int>(badFlagName);
            if (propertyValue > 0)
            {
                var diff = propertyValue - goodValue;
                Game.Achievement.SetFlag(AchievementMode.OneGame, goodFlagName, diff);
                if (badValue != 0)
                {
                    Game.Achievement.SetFlag(AchievementMode.OneGame, badFlagName, -badValue);
                }
            }
            else if (propertyValue < 0)
            {
                var diff = -propertyValue - badValue;
                Game.Achievement.SetFlag(AchievementMode.OneGame, badFlagName, diff);
                if (goodValue != 0)
                {
                    Game.Achievement.SetFlag(AchievementMode.OneGame, goodFlagName, -goodValue);
                }
            }
            else
            {
                if (goodValue != 0)
                {
                    Game.Achievement.SetFlag(AchievementMode.OneGame, goodFlagName, -goodValue);
                }
                if (badValue != 0)
                {
                    Game.Achievement.SetFlag(AchievementMode.OneGame, badFlagName, -badValue);
                }
            }
        }

        /// <summary>
        /// Keeps a running maximum. With 40 stored, a value of 35 changes nothing, while 52 is
        /// assigned in Total mode.
        /// </summary>
        private void AssignFlagIfValueBigger(string flagName, int value)
        {
            var flagValue = Game.Achievement.GetEntry<int>(flagName);
            if (value > flagValue)
            {
                Game.Achievement.AssignFlag(AchievementMode.Total, flagName, value);
            }
        }
    }
}
