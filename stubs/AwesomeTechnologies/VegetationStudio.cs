// Stand-in for Vegetation Studio and TouchReact (AwesomeTechnologies): the vegetation system keeps its package and settings and answers queries on the cells it holds (none are baked here).
using System.Collections.Generic;
using UnityEngine;

namespace AwesomeTechnologies
{
	public class VegetationSettings
	{
		public float VegetationDistance;
		public float GrassDensity = 1f;
		public float PlantDensity = 1f;
		public float TreeDensity = 1f;
	}

	public class VegetationPackage
	{
		public List<object> VegetationInfoList = new List<object>();
	}

	public class VegetationCell
	{
		public Rect Rectangle;
		public int TreeCount;
		public int GrassCount;
		public List<Utility.CustomList<Matrix4x4>> IndirectVegetationLists = new List<Utility.CustomList<Matrix4x4>>();

		public Utility.CustomList<Matrix4x4> GetCurrentIndirectVegetationList(int index)
		{
			return index >= 0 && index < IndirectVegetationLists.Count ? IndirectVegetationLists[index] : null;
		}
	}

	public class VegetationCellQuadTree
	{
		public readonly List<VegetationCell> Cells = new List<VegetationCell>();

		public List<VegetationCell> Query(Rect rect) { return Cells.FindAll(c => c.Rectangle.Overlaps(rect)); }
	}

	public class VegetationSystem : MonoBehaviour
	{
		public List<VegetationPackage> VegetationPackageList = new List<VegetationPackage> { new VegetationPackage() };
		public int VegetationPackageIndex;
		public VegetationSettings vegetationSettings = new VegetationSettings();
		public VegetationCellQuadTree VegetationCellQuadTree = new VegetationCellQuadTree();

		public VegetationPackage CurrentVegetationPackage { get { return VegetationPackageList[VegetationPackageIndex]; } }

		public void SetVegetationPackage(int index, bool refresh)
		{
			if (index >= 0 && index < VegetationPackageList.Count)
				VegetationPackageIndex = index;
		}
	}
}

namespace AwesomeTechnologies.Utility
{
	public class CustomList<T>
	{
		public T[] Data = new T[0];
		public int Count;
	}

	public static class MatrixTools
	{
		public static Vector3 ExtractTranslationFromMatrix(Matrix4x4 matrix) { return new Vector3(matrix.m03, matrix.m13, matrix.m23); }
	}
}

namespace AwesomeTechnologies.TouchReact
{
	public class TouchReactSystem : MonoBehaviour
	{
	}

	public class TouchReactCollider : MonoBehaviour
	{
	}
}
