/*
 * Load returns default(T), which is null for reference types, and CheckHasResource reports false,
 * whatever path is given.
 */
using UnityEngine;

namespace Fenratro.Resource
{
    public class EditorResourceProvider : ObjectResourceProvider
    {
        const string Prefix = "Assets/";

        public EditorResourceProvider(ICoroutineRunner runner) : base(runner) { }

        public override T Load<T>(string path)
        {
            return default(T);
        }

        public override bool CheckHasResource(string path)
        {
            return false;
        }
    }
}
