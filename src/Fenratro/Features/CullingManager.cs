/*
 * Sorts registered components into distance bands measured from ReferenceTransform, and tells each
 * component its band index through SetLevelIndex. The constructor subscribes the parameterless
 * Refresh to the updater's Frame list, so every tracked component is re-banded each frame. Add and
 * Update re-band a single component at once. Query and QueryIndices filter against the same
 * thresholds, and Dispose unsubscribes from Frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// 依與參考點(玩家)的距離把實體分到CullingLevel, 每幀更新並通知等級改變
	/// </summary>
	public class CullingManager : ICullingManager
	{
		/// <summary>
		/// The CullingLevel enum's integer values, sorted ascending, act as distance thresholds, so
		/// a band index is a position in this array.
		/// </summary>
		private static readonly float[] levels = Enum.GetValues(typeof(CullingLevel)).Cast<int>().OrderBy(v => v).Select(v => (float)v).ToArray();

		private readonly List<CullingComponent> components = new List<CullingComponent>();
		private readonly Dictionary<CullingComponent, Vector3> positions = new Dictionary<CullingComponent, Vector3>();
		private UpdaterManager updater;

		public Camera CullingCamera { get; set; }

		public Transform ReferenceTransform { get; set; }

		public bool Enabled { get; set; } = true;

		public CullingManager(UpdaterManager updater)
		{
			this.updater = updater;
			updater.Frame.Add(Refresh);
		}

		public static float GetValueByLevel(CullingLevel level)
		{
			return (int)level;
		}

		public static float GetValueByIndex(int index)
		{
			// An out-of-range index yields float.MaxValue, so every registered component passes
			// the distance filter.
			return index >= 0 && index < levels.Length ? levels[index] : float.MaxValue;
		}

		public static int GetIndexByLevel(CullingLevel level)
		{
			return Array.IndexOf(levels, GetValueByLevel(level));
		}

		public void Add(CullingComponent comp, Vector3 pos)
		{
			// Adding a component twice keeps one list entry and only replaces its stored position.
			if (!positions.ContainsKey(comp))
			{
				components.Add(comp);
			}
			positions[comp] = pos;
			Refresh(comp);
		}

		public void Update(CullingComponent comp, Vector3 pos)
		{
			// Positions for components that were never added are ignored.
			if (positions.ContainsKey(comp))
			{
				positions[comp] = pos;
				Refresh(comp);
			}
		}

		public void Remove(CullingComponent comp)
		{
			components.Remove(comp);
			positions.Remove(comp);
		}

		public IEnumerable<CullingComponent> Query(CullingLevel cullingLevel)
		{
			var distance = GetValueByLevel(cullingLevel);
			return components.Where(c => Distance(c) <= distance).ToList();
		}

		public int QueryIndices(CullingLevel cullingLevel, ref int[] result, int startIndex = 0)
		{
			return QueryIndices(GetIndexByLevel(cullingLevel), ref result, startIndex);
		}

		/// <summary>
		/// 把距離等級索引內的實體在清單中的索引寫入result, 回傳寫入的數量
		/// </summary>
		public int QueryIndices(int distanceIndex, ref int[] result, int startIndex = 0)
		{
			var distance = GetValueByIndex(distanceIndex);
			int count = 0;
			for (int i = 0; i < components.Count; i++)
			{
				// The stored indices point into the components list, so Remove shifts the indices
				// that later calls return.
				if (Distance(components[i]) > distance)
				{
					continue;
				}
				if (startIndex + count >= result.Length)
				{
					// The buffer grows to twice the needed size. For example, startIndex 3 with an
					// empty 3-slot array resizes it to 8.
					Array.Resize(ref result, (startIndex + count + 1) * 2);
				}
				result[startIndex + count++] = i;
			}
			return count;
		}

		public void Draw()
		{
			if (ReferenceTransform == null)
			{
				return;
			}
			foreach (var comp in components)
			{
				if (comp.Visible)
				{
					Debug.DrawLine(ReferenceTransform.position, positions[comp], Color.green);
				}
			}
		}

		public void Dispose()
		{
			updater?.Frame.Remove(Refresh);
			updater = null;
			components.Clear();
			positions.Clear();
		}

		private void Refresh()
		{
			if (!Enabled || ReferenceTransform == null)
			{
				return;
			}
			// Iterating a copy lets SetLevelIndex callbacks add or remove components without
			// breaking the loop.
			foreach (var comp in components.ToArray())
			{
				Refresh(comp);
			}
		}

		private void Refresh(CullingComponent comp)
		{
			if (!Enabled || ReferenceTransform == null)
			{
				return;
			}
			var distance = Distance(comp);
			// This picks the first threshold at or above the distance. With thresholds 10 and 30,
			// a distance of 20 gives index 1, and 40 matches none, so the component gets
			// int.MaxValue.
			var index = Array.FindIndex(levels, v => distance <= v);
			comp.SetLevelIndex(index < 0 ? int.MaxValue : index);
		}

		private float Distance(CullingComponent comp)
		{
			// With no reference, or an unregistered component, the distance counts as infinitely
			// far.
			if (ReferenceTransform == null || !positions.TryGetValue(comp, out var pos))
			{
				return float.MaxValue;
			}
			return Vector3.Distance(ReferenceTransform.position, pos);
		}
	}
}
