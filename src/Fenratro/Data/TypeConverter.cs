/*
 * Converts record fields to and from the text of FileHelpers data files. Each class derives from
 * FileHelpers' ConverterBase, whose StringToField turns cell text into a field value and whose
 * FieldToString writes it back. A field picks its converter with [FieldConverter(typeof(...))], as
 * ClickedNodes and Condition do here. The converters cover JSON through Json.NET, flow node
 * graphs, comma-separated lists and arrays, enums, tuples, colors, "(key,value)" dictionaries,
 * formulas and skill selectors. Most write the shape their own StringToField parses, though some
 * lose detail on the way, such as rounded floats, enums written as numbers and rejected graphs
 * written as "0". Some converters keep static state shared by all instances, either a
 * StringBuilder or a Vector3Converter that vector parsing is handed to.
 */
using System;
using FileHelpers;
using System.Collections.Generic;
using System.Text;
using EnumsNET;
using Fenratro.Flow;
using Fenratro.Utility;
using UnityEngine;
using System.Globalization;
using Newtonsoft.Json;
using Fenratro.Data.Converter;
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Flow.Battle;

namespace Fenratro.Data
{
    #region Json Converter

    /// <summary>
    /// json string to type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class JsonConverter<T> : ConverterBase
    {
        /// <summary>
        /// Deserializes through the non-generic overload with typeof(T) as the target, so the
        /// result comes back boxed as object, the type ConverterBase returns. FieldToString uses
        /// Json.NET's default settings, so both directions share one format.
        /// </summary>
        public override object StringToField(string from)
        {
            Type type = typeof(T);
            return JsonConvert.DeserializeObject(from, type);
        }

        public override string FieldToString(object from)
        {
            return JsonConvert.SerializeObject(from);
        }
    }

    /// <summary>
    /// Same JSON round trip as JsonConverter&lt;T&gt;, but reading and writing both go through one
    /// settings object of type TSetting, so its options apply equally in each direction. TSetting
    /// needs a parameterless constructor because the converter creates it itself.
    /// </summary>
    public class JsonConverter<T, TSetting> : ConverterBase
        where TSetting : JsonSerializerSettings, new()
    {
        private JsonSerializerSettings setting;

        public JsonConverter()
        {
            // One settings instance is made per converter and reused for every call.
            setting = new TSetting();
        }


        public override object StringToField(string from)
        {
            return JsonConvert.DeserializeObject<T>(from, setting);
        }

        public override string FieldToString(object from)
        {
            return JsonConvert.SerializeObject(from, setting);
        }
    }
    #endregion

    #region Flow Node Graph Converter

    /// <summary>
    /// Base for fields that hold a node graph. The text is the serialized output node of the graph,
    /// and "0" stands for no graph. Subclasses supply the graph type T, which needs a parameterless
    /// constructor, and decide through CheckOutput which outputs get written.
    /// </summary>
    public abstract class NodeGraphConverter<T> : ConverterBase where T : INodeGraph, new()
    {
        private const string EmptyString = "0";
        public override object StringToField(string from)
        {
            // Any text whose first character is '0' reads back as a null field, not only "0"
            // itself.
            if (from == EmptyString || from.StartsWith("0"))
            {
                return null;
            }
            // Reading uses FastOutputNodeConvert.Deserialize with false as its second argument,
            // while writing below uses OutputNodeConvert.Serialize. A fresh T is created, and only
            // its Output is set from the parsed node.
            OutputNode n = FastOutputNodeConvert.Deserialize(from, false);
            T g = new T();
            g.Output = n;
            return g;
        }

        public override string FieldToString(object from)
        {
            // Three cases write "0": a null field, a graph without an output, and an output that
            // CheckOutput rejects. StringToField turns "0" back into null, so none of these comes
            // back as a graph object.
            if (from == null)
            {
                return EmptyString;
            }
            INodeGraph g = from as INodeGraph;
            if (g.Output == null)
            {
                return EmptyString;
            }
            return CheckOutput(g.Output) ? OutputNodeConvert.Serialize(g.Output) : EmptyString;
        }

        /// <summary>
        /// Returns false for an output that should be stored as the empty marker instead of being
        /// serialized.
        /// </summary>
        protected abstract bool CheckOutput(IOutput output);
    }


    public class BaseFlowGraphConverter : NodeGraphConverter<BaseFlowGraph>
    {
        /// <summary>
        /// Rejects a LogicalNode whose inputListNode is null or empty, and a MultiAction whose
        /// actionListNode is null or empty; any other output passes. For example, a MultiAction
        /// with zero actions is written as "0" and read back as a null BaseFlowGraph.
        /// </summary>
        protected override bool CheckOutput(IOutput output)
        {
            switch (output)
            {
                case LogicalNode ln:
                    if (ln.inputListNode == null || ln.inputListNode.Count == 0)
                    {
                        return false;
                    }
                    break;
                case MultiAction ma:
                    if (ma.actionListNode == null || ma.actionListNode.Count == 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
    }


    public class BattleBehaviourConverter : NodeGraphConverter<BattleBehaviourGraph>
    {
        /// <summary>
        /// Only an EventCollectionNode whose child list is null or empty is rejected; every other
        /// output is serialized.
        /// </summary>
        protected override bool CheckOutput(IOutput output)
        {
            switch (output)
            {
                case EventCollectionNode c:
                    if (c.child == null || c.child.Count == 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
    }
    #endregion

    #region FileHelper converter

    /// <summary>
    /// string[] => "STR, STR, STR"
    /// </summary>
    public class StringArrayConverter : ConverterBase
    {
        /// <summary>
        /// One buffer serves every instance of this converter; FieldToString clears it before
        /// building each result.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        public override object StringToField(string from)
        {
            // Text for which IsNullOrEmpty holds gives a null array, not an empty one.
            // FieldToString in turn writes both null and an empty array as an empty string.
            if (from.IsNullOrEmpty())
            {
                return null;
            }

            // Each piece is trimmed, so "a, b ,c" reads as ["a","b","c"]. An element that itself
            // contains a comma splits into two on reading.
            string[] s = from.Split(',');
            for (int i = 0; i < s.Length; i++)
            {
                s[i] = s[i].Trim();
            }

            return s;
        }

        public override string FieldToString(object from)
        {
            sb.Clear();
            if (from == null)
            {
                return string.Empty;
            }

            var array = from as string[];
            if (array.Length == 0)
            {
                return string.Empty;
            }

            // Elements are joined by a bare ',' with no space. StringToField trims each piece, so
            // "a,b" and "a, b" read the same.
            sb.Append(array[0]);
            for (int i = 1; i < array.Length; i++)
            {
                sb.Append(',');
                sb.Append(array[i]);
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// Works like StringArrayConverter but for List&lt;string&gt;. Reading has no empty check, so
    /// "" gives a list holding one empty string, while writing an empty list gives "".
    /// </summary>
    public class StringListConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            List<string> strings = new List<string>();
            string[] array = from.Split(',');
            strings.AddRange(array);
            for (int i = 0; i < strings.Count; i++)
            {
                strings[i] = strings[i].Trim();
            }
            return strings;
        }

        public override string FieldToString(object from)
        {
            string s = string.Empty;
            if (from == null)
            {
                return s;
            }

            var list = from as List<string>;
            if (list.Count == 0)
            {
                return s;
            }

            // A single item is returned as is. Otherwise each item is followed by ',' and the last
            // comma is cut off, so ["x","y"] builds "x,y," and returns "x,y".
            if (list.Count == 1)
            {
                return list[0];
            }

            foreach (var item in list)
            {
                s += item + ',';
            }

            s = s.Substring(0, s.Length - 1);
            return s;
        }
    }

    public class FloatArrayConverter : ConverterBase
    {
        /// <summary>
        /// Pieces that float.TryParse rejects are left at 0 instead of failing, so "1.5, abc, 2"
        /// gives [1.5, 0, 2]. The array length always equals the number of comma-separated pieces.
        /// </summary>
        public override object StringToField(string from)
        {
            string[] separator = from.Split(',');
            var array = new float[separator.Length];

            for (int i = 0; i < separator.Length; i++)
            {
                if (float.TryParse(separator[i].Trim(), out float f))
                {
                    array[i] = f;
                }
            }

            return array;
        }

        public override string FieldToString(object from)
        {
            var array = from as float[];
            if (array == null || array.Length == 0)
            {
                return string.Empty;
            }

            // The "0.##" format keeps at most two decimals and rounds the rest: 1.256 writes
            // "1.26" and 3.0 writes "3". Values are separated by ", ".
            string s = string.Format("{0:0.##}", array[0]);
            for (int i = 1; i < array.Length; i++)
            {
                s += string.Format(", {0:0.##}", array[i]);
            }

            return s;
        }
    }

    public class Vector3ListConverter : ConverterBase
    {
        /// <summary>
        /// Shared by all instances; each vector's text without its parentheses is handed to this
        /// converter in both directions.
        /// </summary>
        private static Vector3Converter converter = new Vector3Converter();

        public override object StringToField(string from)
        {
            List<Vector3> list = new List<Vector3>();
            // The first and last characters are cut off, and every "),(" becomes '*' to split on.
            // For example, "(1,2,3),(4,5,6)" becomes "1,2,3*4,5,6" and then "1,2,3" and "4,5,6". A
            // separator written with a space, such as "), (", is not recognized.
            string[] positions = from.Substring(1, from.Length - 2).Replace("),(", "*").Split('*');
            foreach (var item in positions)
            {
                Vector3 v = (Vector3) converter.StringToField(item);
                list.Add(v);
            }

            return list;
        }

        public override string FieldToString(object from)
        {
            var list = from as List<Vector3>;
            string s = string.Empty;
            foreach (var item in list)
            {
                // Each vector is wrapped in parentheses and followed by a comma, and TrimEnd
                // removes the last comma. The result has the "(…),(…)" shape StringToField
                // expects, and an empty list writes "".
                s += "(" + converter.FieldToString(item) + "),";
            }

            s = s.TrimEnd(',');
            return s;
        }
    }

    public class EnumConverter<TEnum> : ConverterBase
    {
        public override object StringToField(string from)
        {
            // Enum.Parse accepts a member name or a numeric string and throws on anything else.
            return (TEnum) Enum.Parse(typeof(TEnum), from);
        }

        public override string FieldToString(object from)
        {
            // A value is written as its number, not its name, so a field read from "Fire" is
            // written back as that member's integer value. Values that are neither TEnum nor int
            // write "".
            if (from is TEnum || from is int)
            {
                return ((int) from).ToString();
            }

            return "";
        }
    }

    public class EnumListConverter<TEnum> : ConverterBase
    {
        public override object StringToField(string from)
        {
            // A new EnumConverter is made on each call, and each comma-separated piece is handed
            // to it as is, without trimming.
            EnumConverter<TEnum> convent = new EnumConverter<TEnum>();
            var list = new List<TEnum>();
            from.Split(',').ForEach((s) =>
            {
                list.Add((TEnum) convent.StringToField(s));
            });
            return list;
        }

        public override string FieldToString(object from)
        {
            EnumConverter<TEnum> convent = new EnumConverter<TEnum>();
            string s = string.Empty;
            if (from == null)
            {
                return s;
            }

            var list = from as List<TEnum>;
            if (list.Count == 0)
            {
                return s;
            }

            if (list.Count == 1)
            {
                return convent.FieldToString(list[0]);
            }

            // Items are written as numbers joined by ',', and the last comma is removed. For
            // example, members with values 2 and 5 give "2,5".
            foreach (var item in list)
            {
                s += convent.FieldToString(item) + ",";
            }

            s = s.Substring(0, s.Length - 1);
            return s;
        }
    }

    public class TimeRangeListConverter : ConverterBase
    {
        /// <summary>
        /// Each comma-separated piece is a "start-end" pair of integers, so "8-12, 14-18" reads as
        /// [(8,12),(14,18)]. Because '-' is the separator, a piece without '-' throws when a[1] is
        /// read.
        /// </summary>
        public override object StringToField(string from)
        {
            List<(int, int)> arr = new List<(int, int)>();
            string[] array = from.Split(',');
            foreach (var s in array)
            {
                string[] a = s.Trim().Split('-');
                int start = int.Parse(a[0].Trim());
                int end = int.Parse(a[1].Trim());
                (int, int) t = (start, end);
                arr.Add(t);
            }

            return arr;
        }

        public override string FieldToString(object from)
        {
            var arr = from as List<(int, int)>;
            string s = string.Empty;
            if (arr != null && arr.Count > 0)
            {
                foreach (var item in arr)
                {
                    // Pairs are joined by ", " and the last two characters are cut, so
                    // [(8,12),(14,18)] writes "8-12, 14-18", the form StringToField reads. A null
                    // or empty list writes "".
                    s += $"{item.Item1}-{item.Item2}, ";
                }

                s = s.Substring(0, s.Length - 2);
            }

            return s;
        }
    }

    public class ValueTupleIntConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            // "3" reads as (3,0) because the second number defaults to 0 when absent, and "3, 5"
            // reads as (3,5). Text after a second comma is ignored. Writing always emits both
            // numbers, as "3,5".
            var arr = from.Split(',');
            int a = int.Parse(arr[0].Trim());
            int b = 0;
            if (arr.Length > 1)
            {
                b = int.Parse(arr[1].Trim());
            }

            return new ValueTuple<int, int>(a, b);
        }

        public override string FieldToString(object from)
        {
            var t = (ValueTuple<int, int>) from;
            return t.Item1 + "," + t.Item2;
        }
    }

    public class ColorConverter : ConverterBase
    {
        /// <summary>
        /// Scales a 0–255 byte to Unity's 0–1 float channel.
        /// </summary>
        private const float n = 1.0f / 255.0f;

        public override object StringToField(string from)
        {
            // Only "#" followed by exactly eight hex digits (RRGGBBAA) is read. Any other text,
            // including the six-digit "#RRGGBB", gives Color.white.
            if (from.Length == 9 && from[0] == '#')
            {
                // Eight digits fill all 32 bits of the int, so values from 80000000 up parse as
                // negative. Each (byte) cast keeps only the low eight bits before the next shift,
                // so the channels still come out right. Example "#FF800040": a = 0x40/255 ≈ 0.25,
                // b = 0, g = 0x80/255 ≈ 0.50, r = 1.
                var hex = int.Parse(from.Substring(1, 8), NumberStyles.HexNumber);
                Color color = Color.white;
                color.a = (byte) hex *n;
                hex >>= 8;
                color.b = (byte) hex *n;
                hex >>= 8;
                color.g = (byte) hex *n;
                hex >>= 8;
                color.r = (byte) hex *n;
                return color;
            }
            else
            {
                return Color.white;
            }
        }

        public override string FieldToString(object from)
        {
            var color = (Color) from;
            // Each channel is multiplied by 255 and cast to byte, which truncates, so 0.5 becomes
            // 127. The channels are packed R, G, B, A from high to low and written as eight
            // upper-case hex digits after '#', the form StringToField reads.
            var hex = ((byte) (color.r * 255f) << 24) + ((byte) (color.g * 255f) << 16) + ((byte) (color.b * 255f) << 8) +
                      (byte) (color.a * 255f);
            return "#" + hex.ToString("X8");
        }
    }

    /// <summary>
    /// Dictionaries are written as "(key,value)(key,value)". Subclasses decide through KeyParse and
    /// ValueParse how each trimmed key and value text becomes T1 and T2.
    /// </summary>
    public abstract class DictionaryConverter<T1, T2> : ConverterBase
    {
        public override object StringToField(string from)
        {
            Dictionary<T1, T2> ds = new Dictionary<T1, T2>();
            // The outer parentheses are removed and each ")(" becomes '*' to split on. For
            // example, "(Fire,10)(Ice,5)" gives "Fire,10*Ice,5", then the pairs "Fire,10" and
            // "Ice,5". A key that repeats after parsing makes Dictionary.Add throw.
            string[] array = from.Substring(1, from.Length - 2).Replace(")(", "*").Split('*');
            foreach (string s in array)
            {
                string[] a = s.Split(',');
                string k = a[0].Trim();
                string value = a[1].Trim();
                ds.Add(KeyParse(k), ValueParse(value));
            }

            return ds;
        }

        public override string FieldToString(object from)
        {
            string s = string.Empty;
            if (from == null)
            {
                return s;
            }

            var ds = from as Dictionary<T1, T2>;
            if (ds.Count == 0)
            {
                return s;
            }

            // Each entry is written as key and value ToString followed by ")(", and the dangling
            // '(' is cut. Two entries build "(Fire,10)(Ice,5)(" and return "(Fire,10)(Ice,5)",
            // with enum keys appearing by name.
            s += "(";
            foreach (var item in ds)
            {
                s += $"{item.Key},{item.Value})(";
            }

            s = s.Substring(0, s.Length - 1);
            return s;
        }

        protected abstract T1 KeyParse(string str);
        protected abstract T2 ValueParse(string str);

        protected TEnum EnumCoverter<TEnum>(string from)
        {
            // Parses case-insensitively through EnumsNET; an unknown name becomes default(TEnum),
            // the enum's zero value.
            if (Enums.TryParse(typeof(TEnum), from, true, out object t))
            {
                return (TEnum) t;
            }

            return default;
        }

        protected int IntCoverter(string from)
        {
            // TryParse sets value to 0 on failure, so text that isn't an integer reads as 0.
            int.TryParse(from, out int value);
            return value;
        }
    }

    public class EnumDictionaryConverter<T1, T2> : DictionaryConverter<T1, T2>
    {
        /// <summary>
        /// After the base parse, every enum member of T1 missing from the text is added with
        /// default(T2). The dictionary therefore holds an entry for every enum value, and lookups
        /// need no ContainsKey check.
        /// </summary>
        public override object StringToField(string from)
        {
            Dictionary<T1, T2> ds = base.StringToField(from) as Dictionary<T1, T2>;
            var array = Enum.GetValues(typeof(T1));
            foreach (T1 item in array)
            {
                if (!ds.ContainsKey(item))
                {
                    ds.Add(item, default);
                }
            }

            return ds;
        }

        protected override T1 KeyParse(string str)
        {
            return EnumCoverter<T1>(str);
        }

        /// <summary>
        /// Ignores the text and returns default. Subclasses override this to keep real values.
        /// </summary>
        protected override T2 ValueParse(string str)
        {
            return default;
        }
    }

    public class EnumIntDictionaryConverter<T> : EnumDictionaryConverter<T, int>
    {
        /// <summary>
        /// Values go through IntCoverter, so bad numbers and members missing from the text both end
        /// up as 0.
        /// </summary>
        protected override int ValueParse(string str)
        {
            return IntCoverter(str);
        }
    }

    public class HurtDictionaryConverter : EnumIntDictionaryConverter<HurtType>
    {
    }

    public class CharacterPropertyDictionaryConverter : EnumIntDictionaryConverter<CharacterProperty>
    {
    }

    public class EquipDictionaryConverter : EnumDictionaryConverter<EquipType, string>
    {
        /// <summary>
        /// Values are kept as trimmed text, and EquipType members absent from the text map to null.
        /// </summary>
        protected override string ValueParse(string str)
        {
            return str;
        }
    }

    /// <summary>
    /// The same string-value mapping as EquipDictionaryConverter, for any enum key type.
    /// </summary>
    public class EnumStringDictionaryConverter<T> : EnumDictionaryConverter<T, string>
    {
        protected override string ValueParse(string str)
        {
            return str;
        }
    }

    /// <summary>
    /// Keys stay as plain text with no enum fill-in, so only pairs present in the text appear.
    /// Values that fail to parse read as 0.
    /// </summary>
    public class StringDictionaryConverter : DictionaryConverter<string, int>
    {
        protected override string KeyParse(string str)
        {
            return str;
        }

        protected override int ValueParse(string str)
        {
            return IntCoverter(str);
        }
    }

    /// <summary>
    /// string解析成struct EnumIntArray
    /// 使用時請在設定中標記address特性，指向EnumIntArray[]數組
    /// 原文形式如 (Property,43),(Hurt,21) 其中(Property,43)稱爲一個部分
    /// </summary>
    public class EnumIntArrayConverter<TEnum> : ConverterBase
        where TEnum : struct, IConvertible, IComparable, IFormattable
    {
        /// <summary>
        /// One buffer is shared by all instances for the same TEnum; FieldToString clears it before
        /// each build.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        public override object StringToField(string from)
        {
            if (string.IsNullOrEmpty(from))
            {
                return null;
            }

            var arr = new EnumArray<TEnum, int>();

            // Scans for "(name,number)" parts. It finds a '(', then the next ',', then the next
            // ')', and moves i to that ')' so the loop's i++ resumes after it. For
            // "(Property,43),(Hurt,21)" the first pass reads "Property" and "43", the second
            // "Hurt" and "21". Text between parts is skipped, and a part missing its ',' or ')'
            // stores nothing.
            for (int i = 0; i < from.Length; i++)
            {
                int l = from.IndexOf('(', i);
                if (l != -1) // 找到左邊界
                {
                    i = l;
                    int m = from.IndexOf(',', l);
                    if (m != -1) // 找到中間的逗號
                    {
                        i = m;
                        int r = from.IndexOf(')', i);
                        if (r != -1) // 找到右邊界
                        {
                            i = r;
                            var str1 = from.Substring(l + 1, m - l - 1);
                            var str2 = from.Substring(m + 1, r - m - 1);
                            var obj = ParseObject(str1);
                            var num = ParseInt(str2);
                            // A name that appears twice overwrites the earlier number, since the
                            // array is indexed by enum value.
                            arr[(TEnum) obj] = num;
                        }
                    }
                }
            }

            return arr;
        }

        public override string FieldToString(object from)
        {
            if (from == null)
            {
                return string.Empty;
            }

            EnumArray<TEnum, int> array = from as EnumArray<TEnum, int>;
            var members = EnumCacheFor<TEnum>.Members;
            if (array == null)
            {
                return "";
            }

            sb.Clear();
            // Walks the members in EnumCacheFor<TEnum>.Members order and writes only entries that
            // are not 0. With every value 0 except Hurt = 21, the text is just "(Hurt,21)".
            for (int i = 0; i < members.Count; i++)
            {
                if (array[members[i].value] != 0)
                {
                    sb.Append('(');
                    sb.Append(members[i].name);
                    sb.Append(',');
                    sb.Append(array[i]);
                    sb.Append(')');
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Empty text gives a boxed 0, and a name Enums.TryParse rejects gives
        /// EnumCacheFor&lt;TEnum&gt;.MinValue. Otherwise the parsed value is turned into a TEnum by
        /// Enums.ToObject.
        /// </summary>
        private object ParseObject(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            if (Enums.TryParse(typeof(TEnum), str, out var result))
            {
                return Enums.ToObject(typeof(TEnum), result);
            }

            return EnumCacheFor<TEnum>.MinValue;
        }

        /// <summary>
        /// Empty or non-numeric text gives 0, so a malformed number stores 0 for its enum entry.
        /// </summary>
        private int ParseInt(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            if (int.TryParse(str, out var result))
            {
                return result;
            }

            return 0;
        }
    }

    /// <summary>
    /// string=> Formula
    /// </summary>
    public class FormulaConverter : ConverterBase
    {
        /// <summary>
        /// Writes the Formula's Expression text; StringToField wraps that text in a new Formula, so
        /// only the expression is kept. A null field writes "".
        /// </summary>
        public override string FieldToString(object from)
        {
            if (from != null)
            {
                return (from as Formula).Expression;
            }
            else
            {
                return string.Empty;
            }
        }

        public override object StringToField(string from)
        {
            return new Formula(from);
        }
    }

    /// <summary>
    /// string into skill selector
    /// </summary>
    public class SelectorConverter : ConverterBase
    {
        private static Vector3Converter converter = new Vector3Converter();

        /// <summary>
        /// Writes "kind : { position }, a, b" with two or four numbers, depending on the selector
        /// type. For example, a SegmentSelector with radii 1 and 5, direction 90 and degree 60
        /// writes "sector : { P }, 1, 5, 90, 60", where P is the Vector3Converter text.
        /// </summary>
        public override string FieldToString(object from)
        {
            if (from == null)
            {
                return string.Empty;
            }
            UnitSelector skillSelector = from as UnitSelector;
            string positionString = converter.FieldToString(skillSelector.Position);
            var str = string.Empty;
            // Cases are tested from top to bottom, and the first matching type decides the form. A
            // selector matching none of them is written as "single" with its base MinRange and
            // Range.
            switch (skillSelector)
            {
                case SegmentSelector select:
                    str += "sector : { " + positionString + " }, ";
                    str += select.MinRadius + ", ";
                    str += select.MaxRadius + ", ";
                    str += select.Direction + ", ";
                    str += select.Degree;
                    break;
                case MovableCircleSelector select:
                    str += "movecircle : { " + positionString + " }, ";
                    str += select.MinRadius + ", ";
                    str += select.MaxRadius;
                    break;
                case CircleSelector select:
                    str += "circle : { " + positionString + " }, ";
                    str += select.MinRadius + ", ";
                    str += select.MaxRadius;
                    break;

                case ChargeSelector select:
                    str += "charge : { " + positionString + " }, ";
                    str += select.MinLength + ", ";
                    str += select.MaxLength + ", ";
                    str += select.Direction + ", ";
                    str += select.Width;
                    break;
                case RectangleSelector select:
                    str += "rect : { " + positionString + " }, ";
                    str += select.MinLength + ", ";
                    str += select.MaxLength + ", ";
                    str += select.Direction + ", ";
                    str += select.Width;
                    break;

                case MoveSelector select:
                    str += "move : { " + positionString + " }, ";
                    str += select.MinRange + ", ";
                    str += select.Range;
                    break;
                case BlinkSelector select:
                    str += "blink : { " + positionString + " }, ";
                    str += select.MinRange + ", ";
                    str += select.Range;
                    break;
                case UnitAirSelector select:
                    str += "air : { " + positionString + " }, ";
                    str += select.MinRange + ", ";
                    str += select.Range;
                    break;
                default:
                    str += "single : { " + positionString + " }, ";
                    str += skillSelector.MinRange + ", ";
                    str += skillSelector.Range;
                    break;
            }

            return str;
        }

        public override object StringToField(string from)
        {
            // Text that IsNullOrEmpty accepts, or "0", gives a plain UnitSelector without any
            // parsing.
            if (from.IsNullOrEmpty() || from == "0")
            {
                return new UnitSelector();
            }

            UnitSelector selector = null;
            // The kind is the text before the first ':', and everything else used is read from
            // arr[1].
            string[] arr = from.Split(':'); // ('sector', '{position}、minR、maxR、dir、degree')
            string vector3 = arr[1].Select('{', '}');
            var position = (Vector3) converter.StringToField(vector3);
            // The numbers start after the first ',' that follows '}', so commas inside the braces
            // are not counted. For "sector : { 1,0,2 }, 0, 5, 90, 60", sArr is ["0"," 5"," 90","
            // 60"].
            int idx = arr[1].IndexOf('}');
            idx = arr[1].IndexOf(',', idx + 1);
            var sArr = arr[1].Substring(idx + 1).Split(',');
            var floatArray = new float[sArr.Length];
            for (int i = 0; i < floatArray.Length; i++)
            {
                // Parsed with the invariant culture, so '.' is the decimal point; a piece that is
                // not a number throws FormatException.
                floatArray[i] = float.Parse(sArr[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
            }

            // The kind is trimmed and lower-cased, and both long names and short aliases (c, mc,
            // s, r, ch, m) are accepted. circle, movecircle, move, single, air and blink read two
            // numbers; sector, rect and charge read four, and fewer numbers throws
            // IndexOutOfRangeException.
            switch (arr[0].Trim().ToLower())
            {
                case "c":
                case "circle":
                    selector = new CircleSelector
                    {
                        MinRadius = floatArray[0],
                        MaxRadius = floatArray[1]
                    };
                    break;
                case "mc":
                case "movecircle":
                    selector = new MovableCircleSelector
                    {
                        MinRadius = floatArray[0],
                        MaxRadius = floatArray[1]
                    };
                    break;
                case "s":
                case "sector":
                    selector = new SegmentSelector
                    {
                        MinRadius = floatArray[0],
                        MaxRadius = floatArray[1],
                        Direction = floatArray[2],
                        Degree = floatArray[3]
                    };
                    break;
                case "r":
                case "rect":
                    selector = new RectangleSelector
                    {
                        MinLength = floatArray[0],
                        MaxLength = floatArray[1],
                        Direction = floatArray[2],
                        Width = floatArray[3]
                    };
                    break;
                case "ch":
                case "charge":
                    selector = new ChargeSelector
                    {
                        MinLength = floatArray[0],
                        MaxLength = floatArray[1],
                        Direction = floatArray[2],
                        Width = floatArray[3]
                    };
                    break;
                case "m":
                case "move":
                    selector = new MoveSelector
                    {
                        MinRange = floatArray[0],
                        Range = floatArray[1]
                    };
                    break;
                case "single":
                    selector = new UnitSelector
                    {
                        MinRange = floatArray[0],
                        Range = floatArray[1]
                    };
                    break;
                case "air":
                    selector = new UnitAirSelector()
                    {
                        MinRange = floatArray[0],
                        Range = floatArray[1]
                    };
                    break;
                case "blink":
                    selector = new BlinkSelector()
                    {
                        MinRange = floatArray[0],
                        Range = floatArray[1]
                    };
                    break;
                // An unknown kind is logged as an error and becomes a plain UnitSelector, which
                // still receives the parsed position below.
                default:
                    selector = new UnitSelector();
                    Logger.LogError("技能範圍解析錯誤 " + from + " !!");
                    break;
            }

            // The position is set after the switch, so every branch gets it.
            selector.Position = position;
            return selector;
        }
    }

    /// <summary>
    /// string(true/false) => bool
    /// used in skill data
    /// </summary>
    public class IgnoreCastBoolConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            // Only "true", in any letter case, reads as true; "1", "yes" and every other text read
            // as false. Writing gives "TRUE" or "FALSE", and both read back.
            return from.Equals("true", StringComparison.OrdinalIgnoreCase) ? true : false;
        }

        public override string FieldToString(object from)
        {
            return from.ToString().ToUpper();
        }
    }
    #endregion

    #region 可轉型
    /// <summary>
    /// 領悟技能天賦
    /// 預設技能、預設天賦
    /// </summary>
    public class DefaultSkillItem : Item, IDefaultSkill
    {
        /// <summary>
        /// Backing fields for the properties below. Each setter returns early when the new value
        /// equals the old one, so OnPropertyChanged fires only on a real change.
        /// </summary>
        private string description;
        private string bookId;
        private int point;
        private int currentExp;
        private List<string> clickedNodes = new List<string>();

        [FieldOrder(5), DisplayName("說明")]
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }

                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        [DisplayName("技能書編號"), FieldOrder(10)]
        public string BookId
        {
            get { return bookId; }
            set
            {
                if (string.Equals(bookId, value))
                {
                    return;
                }

                bookId = value;
                OnPropertyChanged(nameof(BookId));
            }
        }

        [DisplayName("剩餘點數"), FieldOrder(20)]
        public int Point
        {
            get { return point; }
            set
            {
                if (point == value)
                {
                    return;
                }

                point = value;
                OnPropertyChanged(nameof(Point));
            }
        }

        [FieldOrder(25), DisplayName("經驗值")]
        public int CurrentExp
        {
            get { return currentExp; }
            set
            {
                if (currentExp == value)
                {
                    return;
                }

                currentExp = value;
                OnPropertyChanged(nameof(CurrentExp));
            }
        }

        [FieldConverter(typeof(StringListConverter))]
        [FieldOrder(30), DisplayName("以點過")]
        public List<string> ClickedNodes
        {
            get { return clickedNodes; }
            set
            {
                // The list is compared by reference, so editing the current list in place and
                // assigning it again raises no notification. The list is stored through
                // StringListConverter, so an entry containing a comma splits in two on reading.
                if (clickedNodes == value)
                {
                    return;
                }

                clickedNodes = value;
                OnPropertyChanged(nameof(ClickedNodes));
            }
        }
    }

    /// <summary>
    /// 預設天賦
    /// </summary>
    public class DefaultTalentItem : Item
    {
        /// <summary>
        /// Backing fields with the same equality check before OnPropertyChanged as
        /// DefaultSkillItem.
        /// </summary>
        private string description;
        private int point;

        /// <summary>
        /// A plain field, so setting it raises no OnPropertyChanged.
        /// </summary>
        [LinkTo(nameof(TalentNodes)), DisplayName("預設天賦"), FieldOrder(25)]
        public string NodeId;

        /// <summary>
        /// FieldHidden keeps this list out of the FileHelpers record, so it is not read from or
        /// written to the data file.
        /// </summary>
        [FieldHidden] public List<TalentItem> TalentNodes;

        [FieldOrder(5), DisplayName("說明")]
        public string Description
        {
            get { return description; }
            set
            {
                if (string.Equals(description, value))
                {
                    return;
                }

                description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        [FieldOrder(20), DisplayName("剩餘點數")]
        public int Point
        {
            get { return point; }
            set
            {
                if (point == value)
                {
                    return;
                }

                point = value;
                OnPropertyChanged(nameof(Point));
            }
        }
    }

    /// <summary>
    /// 結局
    /// </summary>
    public class EndingItem : Item
    {
        /// <summary>
        /// Backing fields for the two name properties. The Condition graph below is stored through
        /// BaseFlowGraphConverter, so a condition whose output CheckOutput rejects is written as
        /// "0" and loads back as null.
        /// </summary>
        private string prefabName;
        private string bgmName;

        /// <summary>
        /// 結局 prefab 
        /// </summary>
        [FieldOrder(5), DisplayName("結局 Prefab 名稱")]
        public string PrefabName
        {
            get { return prefabName; }
            set
            {
                if (string.Equals(prefabName, value))
                {
                    return;
                }

                prefabName = value;
                OnPropertyChanged(nameof(PrefabName));
            }
        }

        [FieldOrder(10), DisplayName("背景音樂名稱")]
        public string BgmName
        {
            get { return bgmName; }
            set
            {
                if (string.Equals(bgmName, value))
                {
                    return;
                }

                bgmName = value;
                OnPropertyChanged(nameof(BgmName));
            }
        }

        /// <summary>
        /// 結局條件 flow graph
        /// </summary>
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [FieldOrder(20), DisplayName("條件")]
        public BaseFlowGraph Condition;
    }
    #endregion
}
