// Stand-in for Unity (UnityEngine.UI): mesh effects and the vertex stream they edit.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct UIVertex
	{
		public Color32 color;
	}

	public class VertexHelper
	{
		readonly List<UIVertex> vertices = new List<UIVertex>();

		public void Clear()
		{
			vertices.Clear();
		}

		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			stream.AddRange(vertices);
		}

		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			vertices.AddRange(verts);
		}
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}
}
