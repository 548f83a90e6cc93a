/*
 * Base for boolean-valued flow nodes; its text form is the concrete type name.
 */
using Fenratro.Data;
using Fenratro.Flow;
using UnityEngine;

namespace Fenratro.Flow
{
    public abstract class ConditionNode : OutputNode<bool>
    {
        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
