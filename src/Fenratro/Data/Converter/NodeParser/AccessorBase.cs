/*
 * Accessors let the parser fill objects without knowing their types. Each one wraps a target
 * object and an ordered list of member or element accessors, and Push writes a value into the slot
 * at CurrentIndex and then moves to the next slot. ClassAccessor lists fields and properties in
 * GetSerializableMembers order, and ListAccessor grows its list on demand. AccessorPool keeps
 * accessors by runtime type, so their member lists are reused and only the target object is
 * swapped.
 */
using Fenratro.Flow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fenratro.Data.Converter.NodeParser
{
    #region Abstract Class
    internal abstract class AccessorBase
    {
        /// <summary>
        /// Type of this accessor
        /// </summary>
        public virtual Type Type { get; internal set; }
        /// <summary>
        /// Position of the next slot Push will fill. The parser also reads it to find the type of
        /// the value about to arrive.
        /// </summary>
        public int CurrentIndex { get; set; }
        internal List<Accessor> accessor = new List<Accessor>();

        protected object obj;
        /// <summary>
        /// Setting the target rebinds every child accessor to it through SetParent. This is how a
        /// pooled accessor is pointed at a new object without rebuilding its member list.
        /// </summary>
        internal virtual object Object
        {
            get
            {
                return obj;
            }
            set
            {
                obj = value;
                for (int i = 0; i < accessor.Count; i++)
                {
                    accessor[i].SetParent(obj);
                }
            }
        }

        public virtual Accessor this[int index]
        {
            get
            {
                return accessor[index];
            }
        }

        /// <summary>
        /// Slots are filled purely by position: the nth Push goes to the nth member, and member
        /// names play no part.
        /// </summary>
        public void Push(object obj)
        {
            this[CurrentIndex++].Value = obj;
        }
    }
    #endregion

    #region ListAccessor
    internal class ListAccessor : AccessorBase
    {
        /// <summary>
        /// List generic type
        /// </summary>
        public Type GenericType { get; protected set; }

        private IList list;

        internal override object Object
        {
            get => base.Object;
            set
            {
                // The list field is updated before base.Object, so indexer growth writes into the
                // new list.
                list = value as IList;
                base.Object = value;
            }
        }

        /// <summary>
        /// With createInstance false, as the pool uses it, the list stays null until Object is set.
        /// The type must have a generic argument, since element 0 of GetGenericArguments is read.
        /// </summary>
        public ListAccessor(Type listType, bool createInstance = true)
        {
            if (createInstance)
            {
                list = Activator.CreateInstance(listType) as IList;
            }
            GenericType = listType.GetGenericArguments()[0];
            Type = listType;
            Object = list;
        }

        /// <summary>
        /// Slots are created lazily. Reading at or past the last accessor appends a null to the
        /// list and adds a ListItemAccessor for it. If the accessor exists but the list is shorter,
        /// as after a pooled accessor is pointed at a fresh list, a null is appended first. Reading
        /// index 0 and then 1 on an empty list gives two null items ready to be set.
        /// </summary>
        public override Accessor this[int index]
        {
            get
            {
                if (index >= accessor.Count)
                {
                    list.Add(null);
                    var newAccessor = new ListItemAccessor(list, accessor.Count);
                    accessor.Add(newAccessor);
                    return newAccessor;
                }
                if (index >= list.Count)
                {
                    list.Add(null);
                }
                return base[index];
            }
        }
    }
    #endregion

    #region ClassAccessor
    internal class ClassAccessor : AccessorBase
    {
        /// <summary>
        /// The pool passes createInstance false. The member accessors are then built with a null
        /// parent and rebound when Object is set.
        /// </summary>
        public ClassAccessor(Type type, bool createInstance = true)
        {
            Type = type;
            if (createInstance)
            {
                Object = Activator.CreateInstance(type);
            }

            var listMemberInfo = Helper.GetSerializableMembers(type);
            for (int i = 0; i < listMemberInfo.Count; i++)
            {
                Accessor member = default;
                MemberInfo info = listMemberInfo[i];
                if (info is FieldInfo)
                {
                    FieldInfo fieldInfo = info as FieldInfo;
                    member = new FieldAccessor(Object, fieldInfo);
                }
                else if (info is PropertyInfo)
                {
                    PropertyInfo propertyInfo = info as PropertyInfo;
                    member = new PropertyAccessor(Object, propertyInfo);
                }

                if (member != null)
                {
                    accessor.Add(member);
                }
            }
        }
    }
    #endregion

    internal class AccessorPool : TypedConcurrentPool<AccessorBase>
    {
        public AccessorPool(int size) : base(size)
        {
        }

        protected override Microsoft.Extensions.ObjectPool.IPooledObjectPolicy<AccessorBase> GetPoolPolicy<T>()
        {
            return new AccessorPoolPolicy<T>();
        }

        #region methods
        internal AccessorBase GetAccessor(object obj)
        {
            // Fetches an accessor for the object's runtime type, binds the object and resets the
            // slot position; obj must not be null.
            AccessorBase accessor = Get(obj.GetType());
            accessor.Object = obj;
            accessor.CurrentIndex = 0;
            return accessor;
        }

        protected override Type GetInputType(AccessorBase obj)
        {
            return obj.Type;
        }
        #endregion

        private class AccessorPoolPolicy<T> : PoolPolicy<T>
        {
            private Func<Type, AccessorBase> createMethod;

            /// <summary>
            /// The create method is picked once from T. List types get a ListAccessor and all
            /// others a ClassAccessor, each built without an instance of its own.
            /// </summary>
            public AccessorPoolPolicy()
            {
                if (typeof(IList).IsAssignableFrom(typeof(T)))
                {
                    createMethod = CreateListAccessor;
                }
                else
                {
                    createMethod = CreateClassAccessor;
                }
            }

            private AccessorBase CreateListAccessor(Type type)
            {
                return new ListAccessor(type, false);
            }

            private AccessorBase CreateClassAccessor(Type type)
            {
                return new ClassAccessor(type, false);
            }

            public override AccessorBase Create()
            {
                return createMethod(typeof(T));
            }

            public override bool Return(AccessorBase obj)
            {
                // Returning clears the target, which also rebinds the child accessors to null, so
                // a pooled accessor keeps no reference to the last object.
                obj.CurrentIndex = 0;
                obj.Object = null;
                return true;
            }
        }
    }
}
