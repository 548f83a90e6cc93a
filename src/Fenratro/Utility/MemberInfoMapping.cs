/*
 * Holds an object together with a reflected MemberInfo; both are set only by the constructor and
 * are read-only from outside.
 */
using System.Reflection;

namespace Fenratro.Utility
{
    internal struct MemberInfoMapping
    {
        public object Object { get; private set; }

        public MemberInfo Member { get; private set; }

        public MemberInfoMapping(object obj, MemberInfo memberInfo)
        {
            Object = obj;
            Member = memberInfo;
        }
    }
}
