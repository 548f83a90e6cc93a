/*
 * Node graph contract: a graph Output, variables keyed by name or by type, event registration, and
 * a map from names to Unity objects. AddVariableIfNotFound returns an IInput.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Flow
{
    public interface INodeGraph
    {
        IOutput Output { get; set; }

        void SetVariable(string name, object value);
        T GetVariable<T>();
        T GetVariable<T>(string name);
        object GetVariable(string name);
        void RemoveVariable(string name);
        IInput AddVariableIfNotFound<T>();
        IInput AddVariableIfNotFound<T>(string name);

        void RegisterEvent();
        void UnregisterEvent();

        Dictionary<string, UnityEngine.Object> ObjectReference { get; }
    }
}
