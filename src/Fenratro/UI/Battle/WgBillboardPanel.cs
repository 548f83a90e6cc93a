/*
 * Queues floating battle messages per target transform and shows them one at a time for each
 * target, spaced by time seconds. ShowMessage enqueues a message and tries to spawn. CreatePrefab
 * clones the prefab for the message type under this panel and starts Next, which clears the busy
 * flag after the delay and spawns the next message. When a target's queue runs empty, both
 * dictionary entries for it are removed. Different targets proceed independently.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Battle;
using Fenratro.Utility;

namespace Fenratro.UI.Battle
{
    public class WgBillboardPanel : UIWidget
    {
        [SerializeField]
        [DisplayName("普通傷害")]
        private WgBillboard normalMessage;

        [SerializeField]
        [DisplayName("治療")]
        private WgBillboard healMessage;

        [DisplayName("內力")]
        [SerializeField]
        private WgBillboard manaMessage;

        [SerializeField]
        [DisplayName("爆擊傷害")]
        private WgBillboard criticalMessage;

        [SerializeField]
        [DisplayName("閃避")]
        private WgBillboard dodgeMessage;

        [SerializeField]
        [DisplayName("反擊")]
        private WgBillboard counterAttackMessage;

        [SerializeField]
        [DisplayName("訊息")]
        private WgBillboard message;

        [DisplayName("虛招")]
        [SerializeField]
        private WgBillboard trick;

        [DisplayName("卸勁")]
        [SerializeField]
        private WgBillboard release;

        [DisplayName("連擊")]
        [SerializeField]
        private WgBillboard combo;

        private StringTableController stringTable;

        /// <summary>
        /// Rich-text wrappers in which {0} is replaced by the text to colour.
        /// </summary>
        private const string stringRed = "<color=#FF0000>{0}</color>";
        private const string stringYellow = "<color=#FFE820>{0}</color>";
        private const string stringBlue = "<color=#00d2FF>{0}</color>";
        private const string stringGreen = "<color=#09F59F>{0}</color>";

        /// <summary>
        /// Delay between messages for the same target. A message can start while the previous one
        /// still animates if that billboard's duration is longer.
        /// </summary>
        [DisplayName("延遲時間")]
        [SerializeField]
        private float time = 0.8f;

        /// <summary>
        /// dic holds the pending messages for each target. isShowing marks whether a target is
        /// inside its delay window.
        /// </summary>
        private Dictionary<Transform,Queue<(string,MessageType)>> dic = new Dictionary<Transform, Queue<(string, MessageType)>>();
        private Dictionary<Transform, bool> isShowing = new Dictionary<Transform, bool>();

        [Header("測試用")]
        [SerializeField]
        private Transform testTarget;

        protected override void Start()
        {
            base.Start();
            stringTable = new StringTableController();
        }

        public void ShowMessage(Transform target,string value, MessageType type)
        {
            // Without the normal prefab, which also serves as the fallback, messages are dropped.
            if (normalMessage == null) return;
            var data = (value, type);
            if (!dic.ContainsKey(target))
            {
                dic.Add(target,new Queue<(string, MessageType)>());
            }
            if (!isShowing.ContainsKey(target))
            {
                isShowing.Add(target, false);
            }
            // If the target is busy, the message just waits. For example, three hits at once on
            // one target are shown at 0, 0.8 and 1.6 seconds.
            dic[target].Enqueue(data);
            CreatePrefab(target);
        }

        private void CreatePrefab(Transform target)
        {
            // An empty queue ends the target's run. Both entries are removed so a later
            // ShowMessage starts fresh.
            if (dic[target].Count == 0)
            {
                dic.Remove(target);
                isShowing.Remove(target);
                return;
            }
            if (isShowing[target])
            {
                return;
            }
            // The target is marked busy before spawning so that calls during the delay only queue.
            isShowing[target] = true;
            (string value, MessageType type) = dic[target].Dequeue();
            var m = Instantiate(GetPrefabByType(type));
            m.gameObject.SetActive(true);
            m.transform.SetParent(transform);
            // SetData starts the clone's own tween and self-destruction, so the panel keeps no
            // reference to it.
            m.SetData(target,value);
            StartCoroutine(Next(target));
        }

        private WgBillboard GetPrefabByType(MessageType type)
        {
            switch (type)
            {
                case MessageType.Message:
                    return message;

                case MessageType.Normal:
                    return normalMessage;

                case MessageType.Heal:
                    return healMessage;

                case MessageType.Mana:
                    return manaMessage;

                case MessageType.Critical:
                    return criticalMessage;

                case MessageType.Release:
                    return release;

                case MessageType.CounterAttack:
                    return counterAttackMessage;

                case MessageType.Trick:
                    return trick;

                case MessageType.Combo:
                    return combo;

                case MessageType.Dodge:
                    return dodgeMessage;

                // Unlisted types fall back to the normal damage style.
                default:
                    return normalMessage;
            }
        }

        private IEnumerator Next(Transform target)
        {
            var wfs = new WaitForSeconds(time);
            yield return wfs;

            // Frees the slot before the recursive spawn. That call either shows the next queued
            // message or cleans up.
            isShowing[target] = false;
            CreatePrefab(target);
        }

        [Button]
        public void TestNormal()
        {
            ShowMessage(testTarget,"100",MessageType.Normal);
        }

        [Button]
        public void TestHeal()
        {
            ShowMessage(testTarget,"1000000",MessageType.Heal);
        }

        [Button]
        public void TestMana()
        {
            ShowMessage(testTarget, "100", MessageType.Mana);
        }

        [Button]
        public void TestCritical()
        {
            ShowMessage(testTarget,"100",MessageType.Critical);
        }

        [Button]
        public void TestDodge()
        {
            ShowMessage(testTarget,"100",MessageType.Release);
        }

        [Button]
        public void TestCounterAttack()
        {
            ShowMessage(testTarget,"100",MessageType.CounterAttack);
        }

        [Button]
        public void TestMessage()
        {
            ShowMessage(testTarget,"123456789", MessageType.Message);
        }
    }
}
