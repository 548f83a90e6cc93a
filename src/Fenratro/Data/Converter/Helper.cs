/*
 * Reflection helpers for the node parser: list-as-stack extensions, a cached list of the members a
 * type can serialize ordered from base class to derived class, and checks for whether a member or
 * type holds OutputNode values. ClassAccessor builds its field and property accessors from
 * GetSerializableMembers. That order is therefore the order in which values are pushed during
 * parsing.
 */
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;

namespace Fenratro.Data.Converter
{
    internal static class Helper
    {
        #region List push and pop
        /// <summary>
        /// Peek and Pop return default instead of throwing on an empty list, so an empty list looks
        /// the same as a stored default value.
        /// </summary>
        public static T Peek<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                return default;
            }
            return list[list.Count - 1];
        }
        public static void Push<T>(this List<T> list, T item)
        {
            list.Add(item);
        }
        public static T Pop<T>(this List<T> list)
        {
            if (list.Count == 0)
            {
                return default;
            }
            T item = list.Peek();
            list.RemoveAt(list.Count - 1);
            return item;
        }
        #endregion

        /// <summary>
        /// Shared by all threads; after a type's first call, its stored list is returned to every
        /// later caller, including each ClassAccessor built for that type.
        /// </summary>
        private static ConcurrentDictionary<Type, IList<MemberInfo>> serializeableMemberCache
            = new ConcurrentDictionary<Type, IList<MemberInfo>>();

        /// <summary>
        /// 根据父类型由高到低排序
        /// </summary>
        public static IList<MemberInfo> GetSerializableMembers(this Type type)
        {
            if (serializeableMemberCache.ContainsKey(type))
            {
                return serializeableMemberCache[type];
            }

            // Maps each type in the inheritance chain to its depth, stopping before object: the
            // type itself is 0, its base is 1, and so on. For C : B : A this gives C=0, B=1, A=2.
            Type tempType = type;
            IDictionary<Type, int> mapping = new Dictionary<Type, int>();
            int value = 0;
            while (tempType != typeof(object))
            {
                mapping.Add(tempType, value);
                value++;
                tempType = tempType.BaseType;
            }

            var result = new List<MemberInfo>();
            // For OutputNode types, members named x and y are dropped from the result.
            bool flag = typeof(OutputNode).IsAssignableFrom(type);

            // GetMembers may also return methods or constructors. CheckMemberInfo rejects them,
            // since it accepts only public fields and properties with a public setter.
            var flags = BindingFlags.SetProperty | BindingFlags.SetField | BindingFlags.Public | BindingFlags.Instance;
            foreach (var info in type.GetMembers(flags))
            {
                if (flag && (info.Name == "x" || info.Name == "y"))
                {
                    continue;
                }
                if (CheckMemberInfo(info)
                    && !info.HasAttribute<JsonIgnoreAttribute>(false)
                    && !(info is EventInfo))
                {
                    AddToResult(info);
                }
            }

            serializeableMemberCache.TryAdd(type, result);

            // Insertion sort by declaring-type depth. A member goes before the first entry with a
            // smaller depth, so base-class members come first, and members of the same type keep
            // their GetMembers order. With [A(2), C(0)] already present, a B member (1) passes A
            // because 1 > 2 is false, then goes in before C.
            void AddToResult(MemberInfo info)
            {
                if (result.Count == 0)
                {
                    result.Add(info);
                    return;
                }

                for (int i = 0; i < result.Count; i++)
                {
                    int current = mapping[result[i].DeclaringType];
                    if (mapping[info.DeclaringType] > current)
                    {
                        result.Insert(i, info);
                        return;
                    }
                }

                result.Add(info);
            }

            return result;
        }

        private static bool CheckMemberInfo(MemberInfo member)
        {
            // Hard-coded exclusions. objectListNode is excluded only when declared on
            // ObjectEventNode. The three names below are excluded only when declared on the closed
            // type ObjectMemberNode<bool>.
            if (member.DeclaringType == typeof(ObjectEventNode) && member.Name == "objectListNode")
            {
                return false;
            }

            if (member.DeclaringType == typeof(ObjectMemberNode<bool>))
            {
                if (member.Name == "objectNode" || member.Name == "typeName" || member.Name == "memberName")
                {
                    return false;
                }
            }

            if (member.MemberType == MemberTypes.Field)
            {
                return (member as FieldInfo).IsPublic;
            }
            else if (member.MemberType == MemberTypes.Property)
            {
                PropertyInfo property = member as PropertyInfo;
                // A property qualifies only with a public setter and no index parameters, so
                // indexers and get-only properties are skipped.
                MethodInfo method = property.GetSetMethod();
                if (method != null && method.IsPublic && property.GetIndexParameters().Length == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the member the accessor will fill next, not the type of the accessor itself.
        /// </summary>
        public static bool IsCurrentMemberIsOutputNode(this NodeParser.AccessorBase accessor)
        {
            var member = accessor[accessor.CurrentIndex];
            if (typeof(OutputNode).IsAssignableFrom(member.Type))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True for a type derived from OutputNode, or for an IList type whose first generic
        /// argument is one, such as List&lt;LogicalNode&gt;. A non-generic list gives a null
        /// argument and returns false.
        /// </summary>
        public static bool IsOutputNode(this Type type)
        {
            if (typeof(System.Collections.IList).IsAssignableFrom(type))
            {
                Type[] genericArguments = type.GetGenericArguments();
                Type genericType = genericArguments.Length > 0 ? genericArguments[0] : null;
                if (typeof(OutputNode).IsAssignableFrom(genericType)
                    && genericType != null)
                {
                    return true;
                }
            }
            else if (typeof(OutputNode).IsAssignableFrom(type))
            {
                return true;
            }
            return false;
        }
    }
}
