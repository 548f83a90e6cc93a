/*
 * Returns placeholder objects without reading anything. GameObject gets a new cube primitive,
 * Texture2D gets a blank 32x32 texture, and every other type gets null; the path is ignored.
 */
using UnityEngine;

namespace Fenratro.Resource
{
    public class DummyResourceProvider : ObjectResourceProvider
    {
        public DummyResourceProvider(ICoroutineRunner runner) : base(runner)
        {
        }

        public override T Load<T>(string path)
        {
            System.Object obj = null;

            System.Type type = typeof(T);

            if (type == typeof(GameObject))
            {
                // CreatePrimitive places the cube in the active scene right away.
                obj = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            else if (type == typeof(Texture2D))
            {
                obj = new Texture2D(32, 32);
            }
            return obj as T;
        }
    }
}
