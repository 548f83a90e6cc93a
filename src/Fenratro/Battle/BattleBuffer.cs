/*
 * Runs a Lua buff script in a pooled MoonSharp Script and exposes its event functions and a
 * tracked counter to C#. The static constructor registers game types and Vector3 converters once.
 * Each constructor calls CreateScript, which takes a Script from the pool, seeds its globals, and
 * installs a metatable that routes the global "count" into a separate table. It then runs the code
 * and binds the functions named after BattleEventType members into funcTable. Callers add context
 * afterwards through the Set methods, which do nothing when no script was built, and Finished
 * fires with the Id when count becomes 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.Data.Converter;
using JsonIgnoreAttribute = Newtonsoft.Json.JsonIgnoreAttribute;
using JsonConverterAttribute = Newtonsoft.Json.JsonConverterAttribute;
using Fenratro.Features;
using Fenratro.Events;
using Microsoft.Extensions.ObjectPool;
using MoonSharp.Interpreter;
using UnityEngine;

namespace Fenratro.Battle
{
    public class BattleBuffer : IEnumerable<KeyValuePair<BattleEventType, LuaBattleEventHandler>>, IDisposable
    {
        /// <summary>
        /// Name of the Lua global kept in tracked instead of Globals; Count reads it, and setting
        /// it to 0 raises Finished.
        /// </summary>
        const string trackedVariableName = "count";
        /// <summary>
        /// 建立 Script
        /// 為避免 Script 存 Static 變數的問題 先使用物件池紀錄建立時的狀態
        /// 使用時還原
        /// </summary>
        private static DefaultObjectPool<Script> pool = new DefaultObjectPool<Script>(new BattleBufferPoolPolicy(), 768);

        /// <summary>
        /// 當 count = 0 時 觸發
        /// </summary>
        public event Action<string> Finished;

        public string Id { get; private set; }
        public bool IsValid { get; private set; }
        public BufferOrder Order { get; private set; }
        /// <summary>
        /// Reads property[index] as Lua left it, keyed by the boxed enum, and rounds it to the
        /// nearest int, so 1.6 becomes 2.
        /// </summary>
        public int this[BattleProperty index]
        {
            get
            {
                return Mathf.RoundToInt((float)property.Table.Get((object)index).Number);
            }
        }

        Script script;
        /// <summary>
        /// Lua table exposed as the global "property"; scripts fill it with values keyed by
        /// BattleProperty, which the indexer above reads back.
        /// </summary>
        DynValue property;
        /// <summary>
        /// Keeps count out of the raw Globals table, so Lua reads and writes of it always miss
        /// there and go through the metatable handlers GetVariable and SetVariable.
        /// </summary>
        Table tracked;
        /// <summary>
        /// One handler slot per BattleEventType, filled by CreateScript; a slot stays null when the
        /// script defines no function of that name.
        /// </summary>
        private EnumArray<BattleEventType, LuaBattleEventHandler> funcTable = new EnumArray<BattleEventType, LuaBattleEventHandler>();
        public LuaBattleEventHandler this[BattleEventType index] => funcTable[index];

        public ILuaScript LuaItem { get; private set; }

        /// <summary>
        /// Returns -1 when count was never assigned, otherwise the number truncated toward zero, so
        /// 2.7 gives 2. It needs a built script, because tracked is only created in CreateScript.
        /// </summary>
        public int Count
        {
            get
            {
                var count = tracked.Get(trackedVariableName);
                if (count != DynValue.Nil)
                {
                    return (int)count.Number;
                }

                return -1;
            }
        }

        /// <summary>
        /// Registering these types lets their instances, and the enum statics exposed through
        /// CreateStatic, be passed into Lua. Setting DefaultOptions.DebugPrint covers Scripts the
        /// pool creates, and CreateScript sets DebugPrint again on each instance.
        /// </summary>
        static BattleBuffer()
        {
            UserData.RegisterType<GameDifficulty>(InteropAccessMode.Default, null);
            UserData.RegisterType<BattleProperty>(InteropAccessMode.Default, null);
            UserData.RegisterType<DamageDirection>(InteropAccessMode.Default, null);
            UserData.RegisterType<HurtType>(InteropAccessMode.Default, null);
            UserData.RegisterType<Party>(InteropAccessMode.Default, null);
            UserData.RegisterType<Affected>(InteropAccessMode.Default, null);
            UserData.RegisterType<Area>(InteropAccessMode.Default, null);
            UserData.RegisterType<CreatureType>(InteropAccessMode.Default, null);
            UserData.RegisterType<AchievementMode>(InteropAccessMode.Default, null);
            UserData.RegisterType<Gender>(InteropAccessMode.Default, null);

            UserData.RegisterType<BattleController>(InteropAccessMode.Default, null);
            UserData.RegisterType<BattleUnit>(InteropAccessMode.Default, null);
            UserData.RegisterType<DamageInfo>(InteropAccessMode.Default, null);
            UserData.RegisterType<Damage>(InteropAccessMode.Default, null);
            UserData.RegisterType<SkillNodeItem>(InteropAccessMode.Default, null);
            UserData.RegisterType<TalentItem>(InteropAccessMode.Default, null);
            UserData.RegisterType<BufferItem>(InteropAccessMode.Default, null);
            UserData.RegisterType<NicknameItem>(InteropAccessMode.Default, null);
            UserData.RegisterType<AttackEventArgs>(InteropAccessMode.Default, null);
            UserData.RegisterType<AchievementManager>(InteropAccessMode.Default, null);
            UserData.RegisterType<NormalEventController>(InteropAccessMode.Default, null);
            UserData.RegisterType<InventoryItemEventArgs>(InteropAccessMode.Default, null);

            UserData.RegisterType<global::Fenratro.Utility.EnumArray<BattleProperty, int>>(InteropAccessMode.Default, null);
            UserData.RegisterType<KeyValuePair<BattleProperty, int>>(InteropAccessMode.Default, null);
            UserData.RegisterType<ICharacter>(InteropAccessMode.Default, null);

            Script.DefaultOptions.DebugPrint = Print;

            // 自訂轉換器
            Script.GlobalOptions.CustomConverters.SetClrToScriptCustomConversion<Vector3>(Vector3ToLuaTable);
            // With the line above, a Vector3 goes to Lua as a table with x, y and z fields, and
            // such a table converts back to a Vector3 where the CLR side expects one.
            Script.GlobalOptions.CustomConverters.SetScriptToClrCustomConversion(DataType.Table, typeof(Vector3), LuaTableToVector3);
        }

        private static void Print(string s)
        {
            Logger.Log($"<color=blue>[Lua]</color> {s}");
        }

        /// <summary>
        /// A non-table logs an error and yields Vector3.zero; missing fields stay 0, so {x = 1}
        /// gives (1, 0, 0).
        /// </summary>
        private static object LuaTableToVector3(DynValue value)
        {
            Vector3 vector = Vector3.zero;
            if (value.Table == null)
            {
                Logger.LogError($"DynValue is not a table !!");
                return vector;
            }

            double? x = value.Table.Get("x").CastToNumber();
            double? y = value.Table.Get("y").CastToNumber();
            double? z = value.Table.Get("z").CastToNumber();

            if (x != null)
                vector.x = (float)(double)x;
            if (y != null)
                vector.y = (float)(double)y;
            if (z != null)
                vector.z = (float)(double)z;

            return vector;
        }

        /// <summary>
        /// Builds the table in the Script doing the conversion, so the result belongs to that
        /// Script.
        /// </summary>
        private static DynValue Vector3ToLuaTable(Script script, Vector3 vector)
        {
            var table = new Table(script);
            table.Set("x", DynValue.NewNumber(vector.x));
            table.Set("y", DynValue.NewNumber(vector.y));
            table.Set("z", DynValue.NewNumber(vector.z));

            return DynValue.NewTable(table);
        }

        /// <summary>
        /// Id and Order are set before compiling, so they stay even if it fails. An exception from
        /// CreateScript is only logged, which leaves IsValid false and funcTable possibly partly
        /// filled.
        /// </summary>
        public BattleBuffer(string id, string code, List<string> args = null)
        {
            this.Id = id;
            Order = BufferOrder.Zero;
            try
            {
                CreateScript(code, args);
            }
            catch (Exception e)
            {
                Logger.Log(e);
            }
        }

        public BattleBuffer(ILuaScript item)
        {
            LuaItem = item;

            this.Id = item.Id;
            this.Order = item.Order;
            // With empty LuaCode the constructor returns before building anything: script stays
            // null, so every Set method is a no-op and IsValid stays false.
            if (item.LuaCode.IsNullOrEmpty())
            {
                Logger.LogError(item.Id + "Lua code null :" + item.LuaCode);
                return;
            }
            try
            {
                CreateScript(item.LuaCode, item.LuaArgs);
                // Set after DoString, so top-level code in the chunk sees item as nil; only
                // functions called later see it.
                script.Globals["item"] = item;
                if (item is BufferItem bufferItem && bufferItem.Times > 0)
                {
                    // Goes through SetVariable instead of script.Globals["count"]. A raw C# set
                    // would put count into Globals itself, and later Lua assignments would then
                    // never reach __newindex or tracked. When Times is 0 or less, count is left as
                    // the script set it, or -1 through Count if it never did.
                    SetVariable(script.Globals, DynValue.NewString(trackedVariableName), DynValue.NewNumber(bufferItem.Times));
                }
            }
            catch (Exception e)
            {
                Logger.LogError($"Buffer {item.Id} {e}");
            }
        }

        public void Dispose()
        {
        }

        void CreateScript(string code, List<string> args = null)
        {
            // Null or empty code leaves script, property and tracked null and IsValid false.
            if (!code.IsNullOrEmpty())
            {
                // Comes from the shared pool, with globals as BattleBufferPoolPolicy.Return left
                // them, or a fresh Script when the pool is empty.
                script = pool.Get();
                property = DynValue.NewTable(script);
                tracked = new Table(script);

                script.Options.DebugPrint = Print;
                script.Globals["property"] = property;
                script.Globals["Prop"] = UserData.CreateStatic<BattleProperty>();
                script.Globals["Direction"] = UserData.CreateStatic<DamageDirection>();
                script.Globals["HurtType"] = UserData.CreateStatic<HurtType>();
                script.Globals["Party"] = UserData.CreateStatic<Party>();
                script.Globals["GetHurtTypeGap"] = (Func<BattleUnit, BattleUnit, HurtType, float>)Helper.GetHurtTypeGap;
                script.Globals["Affected"] = UserData.CreateStatic<Affected>();
                script.Globals["Area"] = UserData.CreateStatic<Area>();
                script.Globals["Gender"] = UserData.CreateStatic<Gender>();
                script.Globals["CreatureType"] = UserData.CreateStatic<CreatureType>();
                script.Globals["AchievementMode"] = UserData.CreateStatic<AchievementMode>();
                script.Globals["GameDifficulty"] = UserData.CreateStatic<GameDifficulty>();
                // Installed before DoString, so top-level assignments to count are already routed
                // to tracked.
                script.Globals.MetaTable = new Table(script);
                script.Globals.MetaTable["__index"] = (Func<Table, DynValue, DynValue>)GetVariable;
                script.Globals.MetaTable["__newindex"] = (Action<Table, DynValue, DynValue>)SetVariable;
                if (args.HasData())
                {
                    script.Globals["args"] = args;
                }

                script.DoString(code);

                // Each global whose name matches a BattleEventType member and holds a Lua function
                // is bound; a global of another type under such a name is ignored. funcTable
                // starts empty and this runs once per instance, so the duplicate check can only
                // fire when two members map to the same value.
                foreach (var member in EnumCacheFor<BattleEventType>.Members)
                {
                    var func = script.Globals.Get(member.name);
                    if (func != null && func.Function != null)
                    {
                        if (funcTable[member.value] != null)
                        {
                            throw new Exception($"有重複的函式 {member.value}");
                        }
                        // Binds the closure's Call, so invoking the handler runs the Lua function
                        // inside this buffer's Script.
                        funcTable[member.value] = func.Function.Call;
                    }
                }
                // Reached only after DoString and binding finished without throwing.
                IsValid = true;
            }
        }

        /// <summary>
        /// 設定腳色
        /// </summary>
        /// <param name="character"></param>
        public void SetCharacter(ICharacter character)
        {
            if (script == null)
                return;
            script.Globals["unit"] = character;
        }

        public void SetBattleUnit(BattleUnit unit)
        {
            if (script == null)
                return;
            // Writes the same "unit" global as SetCharacter, so whichever is called last wins.
            script.Globals["unit"] = unit;
        }

        public void SetBattleController(BattleController controller)
        {
            if (script == null)
                return;
            script.Globals["controller"] = controller;
        }

        public void SetAchievementManager(AchievementManager achievement)
        {
            if (script == null)
                return;
            script.Globals["achievement"] = achievement;
        }

        public void SetNormalEventContriller(NormalEventController eventController)
        {
            if (script == null)
                return;
            script.Globals["eventController"] = eventController;
        }

        /// <summary>
        /// Handler for __newindex, which Lua calls only for keys absent from the raw Globals. A
        /// numeric count goes to tracked and raises Finished each time it equals 0, repeated zeros
        /// included. A non-number count is stored raw in Globals, after which Lua reads and writes
        /// of count use that raw entry and no longer reach tracked.
        /// </summary>
        private void SetVariable(Table table, DynValue index, DynValue value)
        {
            if (index.Type == DataType.String && value.Type == DataType.Number && index.String == trackedVariableName)
            {
                tracked.Set(index, value);
                if (value.Number == 0)
                {
                    Finished?.Invoke(Id);
                }
            }
            else
            {
                table.Set(index, value);
            }
        }
        /// <summary>
        /// Handler for __index on keys absent from the raw Globals: count is served from tracked,
        /// and any other key falls back to a raw lookup, which yields nil.
        /// </summary>
        private DynValue GetVariable(Table table, DynValue index)
        {
            if (index.Type == DataType.String && index.String == trackedVariableName)
            {
                return tracked.Get(index);
            }
            return table.Get(index);
        }

        public IEnumerator<KeyValuePair<BattleEventType, LuaBattleEventHandler>> GetEnumerator()
        {
            return funcTable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return funcTable.GetEnumerator();
        }
    }
}
