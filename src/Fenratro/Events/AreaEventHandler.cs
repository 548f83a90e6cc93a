/*
 * Reacts to the player entering or leaving map areas. It records the player's current area,
 * switches area background music, shows the area name, marks the area as visited on the blackboard
 * and unlocks its teleporter. An event that arrives while the handler is disabled is kept in a
 * single slot and replayed when IsEnable is set to true. A list of currently entered areas lets
 * overlapping areas hand back to the one still occupied when the player leaves another.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Fenratro;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.FSM.Main;
using Fenratro.UI;

namespace Fenratro.Events
{
    /// <summary>
    /// 區域事件處理器
    /// </summary>
    public class AreaEventHandler : GlobalEventHandler<AreaEventEventArgs>
    {
        private UIManager ui;

        private IAudioManager audio;

        private GameData playData;

        /// <summary>
        /// 暫存事件
        /// </summary>
        /// <remarks>
        /// OnTriggerEnter 在 Awake() Time = 0時執行
        /// 故在關閉事件處理的期間，將執行的事件存起來
        /// 待打開適當的控制器後再讀取存放的事件並處理
        /// </remarks>
        private AreaEventEventArgs current;

        private bool isEnable;

        public bool IsEnable
        {
            private get { return isEnable; }
            set
            {
                isEnable = value;
                if (isEnable)
                {
                    // Replays the event held in current. If nothing is held, OnEvent stops at its
                    // null check, so enabling with no pending event does nothing.
                    OnEvent(current);
                }
            }
        }

        /// <summary>
        /// 暫存玩家剛進入的區域
        /// </summary>
        private List<(string, string)> lastEnteredArea = new List<(string, string)>();

        public AreaEventHandler(EventRouter router, UIManager ui,
            IAudioManager audio, GameData playData) : base(router)
        {
            this.ui = ui;
            this.audio = audio;
            this.playData = playData;
            // Handlers start disabled, so area triggers fired before setup are only stored until
            // IsEnable becomes true.
            this.isEnable = false;
        }

        /// <summary>
        /// Every call, including one made while disabled, overwrites the single held slot. Only the
        /// latest event from a disabled period is replayed, and a null argument clears the slot.
        /// </summary>
        public override void OnEvent(AreaEventEventArgs e)
        {
            if (current != e)
            {
                current = e;
            }

            if (e == null)
            {
                return;
            }

            if (isEnable == false)
            {
                return;
            }

            if (e.Enter)
            {
                EnterEvent(e.Item);
            }
            else
            {
                ExitEvent(e.Item);
            }
        }

        private void EnterEvent(AreaItem item)
        {
            playData.PlayerAreaId = item.Id;

            // Music changes here only while the main state machine is in the InGame state, but the
            // area id is recorded in every state.
            if (Game.FSM.enabledState is InGame)
            {
                audio.PlayAreaBGM(item.Id);
            }

            //判斷是否須提示區域名稱
            // 若沒有 則顯示區域名稱
            if (!lastEnteredArea.Exists(n => n.Item2.Equals(item.Name)))
            {
                // The name notice is skipped when an occupied area shares this name, so moving
                // between overlapping parts of one named area shows the name once.
                var notice = ui.Open<UINotice>();
                if (notice)
                {
                    notice.SetContent(item.Name);
                    notice.Show();
                    notice.Hide();
                }
            }

            //將此區域註記為已訪問
            if (!IsAreaVisited(item.Id))
            {
                // The visited flag is the blackboard entry Area_<id>, the same key IsAreaVisited
                // reads; setting it to 1 is what makes later entries count as visits.
                string flag = "Area_" + item.Id;
                new Flow.SetBlackboardAction()
                {
                    flagName = flag,
                    method = Flow.SetFlagAction.Method.Assign,
                    value = 1
                }.GetValue();
            }

            //開啟傳送點功能
            List<string> points = playData.AvailableTeleporters;
            // Unlocks the area's linked teleporter only once, because the id check on
            // AvailableTeleporters stops repeated entries from adding it again.
            var teleporter = Game.Data.Get<TeleporterItem>(item.TeleporterId);
            if (teleporter != null && !points.Contains(teleporter.Id))
            {
                teleporter.isAvailable = true;
                points.Add(teleporter.Id);
                Logger.Log($"開啟了{teleporter.Name}傳送點", Logger.LogLevel.MESSAGE, "white");
            }

            //移除暫存的事件
            current = null;

            //判斷是否已儲存此區域名稱
            // 若沒有 儲存下來
            if (lastEnteredArea.Exists((a) => a.Item1 == item.Id))
            {
                return;
            }

            // Adding is keyed by id alone, but ExitEvent removes by the (id, name) pair, so both
            // values must match for the entry to be removed.
            lastEnteredArea.Add((item.Id, item.Name));
        }

        private void ExitEvent(AreaItem item)
        {
            lastEnteredArea.Remove((item.Id,item.Name));

            //若玩家從重疊區域離開 回到上一個區域
            if (lastEnteredArea.Count > 0)
            {
                // Falls back to the earliest still-occupied area. Example: enter A, then
                // overlapping B, giving [A, B]. Leaving B leaves [A], so the player area becomes A
                // and, since the names differ, A's music plays.
                var area = lastEnteredArea[0];
                playData.PlayerAreaId = area.Item1;

                // When the remaining entry has the same name as the exited area, the exited area's
                // id is passed to PlayAreaBGM instead of the remaining id.
                if (area.Item2.Equals(item.Name))
                {
                    //剛進入的區域名稱 相同 表示玩家再次踏入重疊區域，恢復背景音樂
                    audio.PlayAreaBGM(item.Id);
                }
                else
                {
                    //最後一次進入的區域名稱 不相同 表示玩家回到不同的區域，播放該區域背景音樂
                    audio.PlayAreaBGM(area.Item1);
                }
            }
            else
            {
                // With no occupied area left, the public area's music plays. The player area id is
                // replaced only if it still points at the area being left.
                string id = GameConfig.PublicArea; 
                if (item.Id == playData.PlayerAreaId)
                {
                    playData.PlayerAreaId = id;
                }

                audio.PlayAreaBGM(id);
            }

            //移除暫存的事件
            current = null;
        }

        /// <summary>
        /// 玩家是否已經訪問過此區域
        /// </summary>
        private bool IsAreaVisited(string areaId)
        {
            // Reads the key written in EnterEvent; any stored value other than exactly 1 counts as
            // not visited.
            string flag = "Area_" + areaId;
            return Game.Blackboard.GetEntry<int>(flag) == 1;
        }
    }
}
