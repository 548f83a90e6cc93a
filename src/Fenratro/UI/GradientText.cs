using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Fenratro.UI
{
    public class GradientText : BaseMeshEffect
    {
        [SerializeField]
        private Color gradientColor;

        /// <summary>
        /// Data structure for a simpler add.
        /// </summary>
        private static UIVertex[] vertex = new UIVertex[6];
        List<UIVertex> list = new List<UIVertex>();

        /// <summary>
        /// Colours the third, fourth and fifth vertices of every six-vertex quad with
        /// gradientColor. The others keep their original colour, which produces the gradient.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }
            vh.GetUIVertexStream(list);

            // The stream is expected to hold whole quads of two triangles, six vertices each.
            for (int i = 0; i < list.Count; i += 6) //3 vertices = a triangle. To gradient our mesh, we need to work with two triangle at a time, otherwise we'll just flat color it.
            {
                //To make it simler to work with, we'll store our two triangles in a tempory array.
                vertex[0] = list[i + 0];
                vertex[1] = list[i + 1];
                vertex[2] = list[i + 2];
                vertex[3] = list[i + 3];
                vertex[4] = list[i + 4];
                vertex[5] = list[i + 5];


                //这里的颜色值随便设置的，就直接使用传进来的color修改。
                vertex[2].color = vertex[3].color = vertex[4].color = gradientColor;

                //save our modified positions back into our stream
                list[i + 0] = vertex[0];
                list[i + 1] = vertex[1];
                list[i + 2] = vertex[2];
                list[i + 3] = vertex[3];
                list[i + 4] = vertex[4];
                list[i + 5] = vertex[5];
            }
            // The mesh is rebuilt from the edited stream, then the reused list is emptied for the
            // next rebuild.
            vh.Clear();
            vh.AddUIVertexTriangleStream(list);
            list.Clear();
        }
    }
}
