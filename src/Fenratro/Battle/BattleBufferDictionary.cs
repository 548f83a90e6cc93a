/*
 * Stores a unit's buffers keyed by Id and keeps a shared per-order event table in sync with them.
 * Adding a buffer registers each of its non-null handlers into the LuaBattleEvent slot for the
 * buffer's Order. Removing one unregisters those handlers and disposes the buffer.
 * GetBattleProperty sums a property over the valid buffers.
 */
namespace Fenratro.Battle
{
    using System;
    using System.Collections.Generic;
    using Fenratro;
    using Fenratro.Data;
    using Fenratro.Utility;

    public class BattleBufferDictionary : EventBasedDictionary<string, BattleBuffer>, IDisposable
    {
        /// <summary>
        /// Supplied by the constructor caller and mutated here; a null slot is created lazily on
        /// first add.
        /// </summary>
        private EnumArray<BufferOrder, LuaBattleEvent> eventDic;

        public BattleBufferDictionary(EnumArray<BufferOrder, LuaBattleEvent> battleEvent)
        {
            this.eventDic = battleEvent;
        }

        public void Dispose()
        {
            foreach (var buff in this.Values)
            {
                buff.Dispose();
            }

            this.Clear();
        }

        /// <summary>
        /// 創建buffer並加入字典
        /// </summary>
        /// <param name="bufferItem"></param>
        public void Add(ILuaScript bufferItem)
        {
            // The script's Id becomes the key; the call goes through the overridden Add, so
            // duplicate handling applies.
            var buff = new BattleBuffer(bufferItem);
            this.Add(bufferItem.Id, buff);
        }

        public void Add(BattleBuffer buff)
        {
            this.Add(buff.Id, buff);
        }

        public override void Add(string key, BattleBuffer value)
        {
            // A null or empty key is ignored silently and the buffer is not stored.
            if (key.IsNullOrEmpty())
            {
                return;
            }

            // A duplicate Id replaces the old buffer; Remove unregisters and disposes it first.
            if (this.ContainsKey(key))
            {
                Logger.Log("有一樣ID的BUFF了  : " + key + " 移除舊的");
                this.Remove(key);
            }

            foreach (var e in value)
            {
                // Only non-null handlers are registered, which keeps the event lists free of
                // nulls.
                if (value[e.Key] != null)
                {
                    if (this.eventDic[value.Order] == null)
                    {
                        this.eventDic[value.Order] = new LuaBattleEvent();
                    }

                    this.eventDic[value.Order][e.Key].Add(value[e.Key]);
                }
            }

            base.Add(key, value);
        }

        /// <summary>
        /// The lookup uses only bufferItem.Id; the result is false when no buffer has that Id.
        /// </summary>
        public bool Remove(BufferItem bufferItem)
        {
            if (this.ContainsKey(bufferItem.Id))
            {
                var buff = this[bufferItem.Id];
                var f = this.Remove(bufferItem.Id);
                buff.Dispose();
                return f;
            }

            return false;
        }

        public override bool Remove(string key)
        {
            if (!this.ContainsKey(key))
            {
                return false;
            }

            var buff = this[key];
            foreach (var e in this[key])
            {
                // Handlers are unregistered only if the order's slot exists.
                if (this.eventDic[buff.Order] != null)
                {
                    this.eventDic[buff.Order][e.Key].Remove(buff[e.Key]);
                }
            }

            this[key].Dispose();
            return base.Remove(key);
        }

        /// <summary>
        /// Buffers that are not valid are skipped. For example, valid buffers giving 3 and -1 plus
        /// an invalid one giving 5 return 2.
        /// </summary>
        public int GetBattleProperty(BattleProperty prop)
        {
            var result = 0;
            foreach (var buff in this)
            {
                if (buff.Value.IsValid)
                {
                    result += buff.Value[prop];
                }
            }

            return result;
        }
    }
}
