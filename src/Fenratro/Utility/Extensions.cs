using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Artemis;
using Artemis.Interface;
using DG.Tweening;
using Fenratro.Data;
using Fenratro.Flow;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fenratro.Utility
{
	public static class Extensions
	{
		#region 集合
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}

		public static bool HasData<T>(this IEnumerable<T> source)
		{
			return source != null && source.Any();
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
			{
				action(item);
			}
		}

		public static int CountIf<T>(this IEnumerable<T> source, Func<T, bool> predicate)
		{
			return source.Count(predicate);
		}

		public static T First<T>(this IList<T> list)
		{
			return list[0];
		}

		public static T Last<T>(this IList<T> list)
		{
			return list[list.Count - 1];
		}

		/// <summary>隨機取一個元素；空清單回傳預設值</summary>
		public static T Random<T>(this IList<T> list)
		{
			if (list == null || list.Count == 0)
			{
				return default(T);
			}
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static T MinByNonAlloc<T>(this IList<T> list, Func<T, float> selector)
		{
			T min = default(T);
			float minValue = float.MaxValue;
			for (int i = 0; i < list.Count; i++)
			{
				float value = selector(list[i]);
				if (value < minValue)
				{
					minValue = value;
					min = list[i];
				}
			}
			return min;
		}

		public static bool In<T>(this T value, params T[] values)
		{
			return Array.IndexOf(values, value) >= 0;
		}

		public static string ToString<T>(this IEnumerable<T> source, Func<T, string> toString)
		{
			return string.Join(", ", source.Select(toString));
		}
		#endregion

		#region 數值
		public static bool Between(this int value, int min, int max, bool inclusive = false)
		{
			return inclusive ? min <= value && value <= max : min < value && value < max;
		}

		public static bool Between(this float value, float min, float max, bool inclusive = false)
		{
			return inclusive ? min <= value && value <= max : min < value && value < max;
		}

		public static bool Between(this float value, (float min, float max) range, bool inclusive = false)
		{
			return value.Between(range.min, range.max, inclusive);
		}
		#endregion

		#region 字串與反射
		/// <summary>取出 open 與 close 之間的字串</summary>
		public static string Select(this string str, char open, char close)
		{
			int start = str.IndexOf(open);
			int end = str.IndexOf(close, start + 1);
			return str.Substring(start + 1, end - start - 1);
		}

		public static bool HasAttribute<T>(this MemberInfo member, bool inherit = true) where T : Attribute
		{
			return member.IsDefined(typeof(T), inherit);
		}

		/// <summary>把遊戲型別宣告的公開欄位與可讀寫屬性複製到 target（引擎型別的成員不複製）</summary>
		public static void CopyMemberTo(this object source, object target)
		{
			var engine = typeof(Object).Assembly;
			for (var type = source.GetType(); type != null && type != typeof(object) && type.Assembly != engine; type = type.BaseType)
			{
				if (!type.IsInstanceOfType(target))
				{
					continue;
				}
				const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
				foreach (var field in type.GetFields(flags))
				{
					if (!field.IsInitOnly)
					{
						field.SetValue(target, field.GetValue(source));
					}
				}
				foreach (var property in type.GetProperties(flags))
				{
					if (property.CanRead && property.CanWrite && property.GetIndexParameters().Length == 0)
					{
						property.SetValue(target, property.GetValue(source));
					}
				}
			}
		}
		#endregion

		#region 向量
		public static float HorizontalDistance(this Vector3 from, Vector3 to)
		{
			from.y = to.y;
			return Vector3.Distance(from, to);
		}

		public static float VerticalDistance(this Vector3 from, Vector3 to)
		{
			return Mathf.Abs(from.y - to.y);
		}

		public static float HorizontalMagnitude(Vector3[] path)
		{
			float length = 0f;
			for (int i = 1; i < path.Length; i++)
			{
				length += path[i - 1].HorizontalDistance(path[i]);
			}
			return length;
		}

		public static float Magnitude(this IList<Vector3> path)
		{
			float length = 0f;
			for (int i = 1; i < path.Count; i++)
			{
				length += Vector3.Distance(path[i - 1], path[i]);
			}
			return length;
		}

		/// <summary>把路徑截短為 maxLength 長</summary>
		public static void ClampMagnitude(this List<Vector3> path, float maxLength)
		{
			float length = 0f;
			for (int i = 1; i < path.Count; i++)
			{
				float segment = Vector3.Distance(path[i - 1], path[i]);
				if (length + segment > maxLength)
				{
					path[i] = path[i - 1] + (path[i] - path[i - 1]).normalized * (maxLength - length);
					path.RemoveRange(i + 1, path.Count - i - 1);
					return;
				}
				length += segment;
			}
		}

		/// <summary>point 在直線 start→end 上的垂足；distance 為垂足自 start 沿 start→end 方向的有號距離</summary>
		public static Vector3 ToEdge(this Vector3 point, Vector3 start, Vector3 end, out float distance)
		{
			var direction = (end - start).normalized;
			distance = Vector3.Dot(point - start, direction);
			return start + direction * distance;
		}

		/// <summary>線段 start→end 上離 point 最近的點</summary>
		public static Vector3 ToEdge(this Vector3 point, Vector3 start, Vector3 end)
		{
			var edge = end - start;
			float t = Mathf.Clamp01(Vector3.Dot(point - start, edge) / edge.sqrMagnitude);
			return start + edge * t;
		}

		public static float ToEdgeDistance(this Vector3 point, Vector3 start, Vector3 end)
		{
			return Vector3.Distance(point, point.ToEdge(start, end));
		}

		/// <summary>俯視 (x,z) 下 a→b→c 為順時針，即 c 在 a→b 的右側</summary>
		public static bool OnRightSide(this Vector3 a, Vector3 b, Vector3 c)
		{
			return (b.x - a.x) * (c.z - a.z) - (b.z - a.z) * (c.x - a.x) < 0f;
		}

		/// <summary>水平面上向右的垂直向量</summary>
		public static Vector3 Right(this Vector3 direction)
		{
			return new Vector3(direction.z, 0f, -direction.x);
		}
		#endregion

		#region Unity 物件
		public static T AddComponentIfNotExist<T>(this GameObject go) where T : Component
		{
			var component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}

		public static T AddComponentIfNotExist<T>(this GameObject go, Action<T> onAdded) where T : Component
		{
			var component = go.GetComponent<T>();
			if (component == null)
			{
				component = go.AddComponent<T>();
				onAdded?.Invoke(component);
			}
			return component;
		}

		public static T Instantiate<T>(this T original) where T : Object
		{
			return Object.Instantiate(original);
		}

		public static void Destroy(this Object obj)
		{
			Object.Destroy(obj);
		}

		/// <summary>元件：銷毀其 GameObject</summary>
		public static void Destroy(this Component component)
		{
			Object.Destroy(component.gameObject);
		}

		public static void DestroyThisComponent(this Component component)
		{
			Object.Destroy(component);
		}

		public static void DestoryImmediate(this GameObject go)
		{
			Object.DestroyImmediate(go);
		}

		public static void Traversal(this Transform transform, Action<Transform> action)
		{
			action(transform);
			foreach (Transform child in transform)
			{
				child.Traversal(action);
			}
		}

		public static void LookAtHorizontal(this Transform transform, Vector3 target)
		{
			target.y = transform.position.y;
			transform.LookAt(target);
		}

		/// <summary>放到 position，高度貼齊其下方的地面</summary>
		public static void SetOnTerrain(this GameObject go, Vector3 position)
		{
			if (Physics.Raycast(new Ray(position + Vector3.up * GameConfig.NpcCapsuleHeight, Vector3.down), out var hit, GameConfig.NpcCapsuleHeight * 2f, Physics.AllLayers, QueryTriggerInteraction.Ignore))
			{
				position.y = hit.point.y;
			}
			go.transform.position = position;
		}

		/// <summary>移動到 endValue，沿途高度貼齊 mask 的地面</summary>
		public static Tweener DORaycastMove(this Transform transform, Vector3 endValue, LayerMask mask, float duration)
		{
			return transform.DOMove(endValue, duration).OnUpdate(() =>
			{
				var position = transform.position;
				if (Physics.Raycast(new Ray(position + Vector3.up * GameConfig.NpcCapsuleHeight, Vector3.down), out var hit, GameConfig.NpcCapsuleHeight * 2f, mask, QueryTriggerInteraction.Ignore))
				{
					position.y = hit.point.y;
					transform.position = position;
				}
			});
		}
		#endregion

		#region 遊戲
		/// <summary>依編號找實體，找不到時用節點所在流程圖的實體</summary>
		public static Entity GetEntityByNode(this OutputNode node, string id)
		{
			return Game.EntityManager.GetEntity(id) ?? node.Graph?.GetVariable<Entity>();
		}

		/// <summary>取得型別為 T 或其子類的元件</summary>
		public static T GetBaseComponent<T>(this Entity entity) where T : class, IComponent
		{
			foreach (var component in entity.Components)
			{
				if (component is T found)
				{
					return found;
				}
			}
			return null;
		}
		#endregion
	}
}
