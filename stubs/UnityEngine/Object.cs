// Stand-in for Unity (UnityEngine): the object model — Object, GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int instanceId = ++nextId;
		string objectName = "";
		internal bool destroyed;

		public string name
		{
			get { return this is Component c && c.gameObject is GameObject g ? g.name : objectName; }
			set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else objectName = value; }
		}

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

		public override int GetHashCode() { return instanceId; }

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Clone(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Clone(original, parent, worldPositionStays); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
				return;
			PlayerLoop.ScheduleDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj) { DestroyNow(obj); }
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			var go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.sceneHandle = SceneManager.DontDestroyOnLoadHandle;
		}

		public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }

		// Over the live, active objects (and their components).
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var active = GameObject.all.Where(g => g.activeInHierarchy);
			return active.OfType<T>().Concat(active.SelectMany(g => g.components).OfType<T>()).ToArray();
		}

		// Destroys at once: OnDisable and OnDestroy, children first detached with their parent.
		internal static void DestroyNow(Object obj)
		{
			if (IsNull(obj))
				return;
			if (obj is GameObject go)
				go.DestroyTree();
			else if (obj is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (obj is Component c)
			{
				if (!c.gameObject.components.Remove(c))
					return;
				if (c is MonoBehaviour mb)
				{
					if (mb.awoken && mb.enabled && c.gameObject.activeInHierarchy)
						Messages.Send(mb, "OnDisable");
					if (mb.awoken)
						Messages.Send(mb, "OnDestroy");
					mb.StopAllCoroutines();
				}
				c.destroyed = true;
			}
			else
				obj.destroyed = true;
		}

		static Object Clone(Object original, Transform parent, bool worldStays)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			var source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.instanceId = ++nextId;
				copy.objectName = original.objectName + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			var clone = CloneTree(source, map);
			foreach (var pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					SerializedCopy.CopyFields(pair.Key, pair.Value, map);
			clone.name = source.name + "(Clone)";
			if (parent != null)
				clone.transform.SetParent(parent, worldStays);
			if (clone.activeInHierarchy)
				clone.transform.Activate(true);
			return map[original];
		}

		static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var clone = new GameObject(source.name, false);
			clone.activeSelf = source.activeSelf;
			clone.tag = source.tag;
			clone.layer = source.layer;
			map[source] = clone;
			foreach (var c in source.components)
			{
				var copy = clone.AddComponentQuiet(c.GetType());
				if (c is Behaviour b)
					((Behaviour)copy).enabledSelf = b.enabledSelf;
				map[c] = copy;
			}
			clone.transform.CopyLocal(source.transform);
			foreach (Transform child in source.transform)
				CloneTree(child.gameObject, map).transform.SetParent(clone.transform, false);
			return clone;
		}
	}

	// Unity copies what it serialises: public or [SerializeField] fields of serialisable types; references into the copied tree point at the copies.
	static class SerializedCopy
	{
		static readonly HashSet<Type> engineTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform), typeof(GameObject) };

		internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
		{
			for (var t = from.GetType(); t != null && !engineTypes.Contains(t) && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f))
						f.SetValue(to, Copy(f.GetValue(from), map, 0));
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true) || IsEngineProperty(f)))
				return false;
			return IsSerializable(f.FieldType);
		}

		// the engine serialises its components' settable properties too (Animator.runtimeAnimatorController, Text.text, ...)
		static bool IsEngineProperty(FieldInfo f)
		{
			var t = f.DeclaringType;
			return t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly == typeof(Object).Assembly && f.Name.EndsWith(">k__BackingField")
				&& t.GetProperty(f.Name.Substring(1, f.Name.IndexOf('>') - 1))?.GetSetMethod() != null;
		}

		static bool IsSerializable(Type t)
		{
			if (t.IsArray)
				return IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
				return IsSerializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
				return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType)
				return false;
			return t.IsValueType || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static object Copy(object value, Dictionary<Object, Object> map, int depth)
		{
			if (value == null || value is string || depth > 7)
				return value;
			if (value is Object o)
				return map.TryGetValue(o, out var mapped) ? mapped : o;
			var type = value.GetType();
			if (type.IsPrimitive || type.IsEnum)
				return value;
			if (value is Array array)
			{
				var copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
				return copy;
			}
			if (value is IList list && type.IsGenericType)
			{
				var copy = (IList)Activator.CreateInstance(type);
				foreach (var item in list)
					copy.Add(Copy(item, map, depth + 1));
				return copy;
			}
			if (type.IsValueType)
				return value;
			var instance = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type);
			for (var t = type; t != null && t != typeof(object); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (IsSerialized(f))
						f.SetValue(instance, Copy(f.GetValue(value), map, depth + 1));
			return instance;
		}
	}

	// Unity's messages: methods found by name on the script's class and its bases, private ones included.
	static class Messages
	{
		static readonly Dictionary<(Type, string, bool), MethodInfo> cache = new Dictionary<(Type, string, bool), MethodInfo>();

		// The most derived method of that name taking no parameter (or, for a message with a value, at most one).
		static MethodInfo Find(Type type, string name, bool withValue)
		{
			lock (cache)
			{
				if (cache.TryGetValue((type, name, withValue), out var found))
					return found;
				for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.Where(m => m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length <= (withValue ? 1 : 0))
						.OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
				return cache[(type, name, withValue)] = found;
			}
		}

		internal static object Send(MonoBehaviour target, string name) { return Send(target, name, null, false); }

		internal static object Send(MonoBehaviour target, string name, object arg, bool withValue)
		{
			var method = Find(target.GetType(), name, withValue);
			if (method == null)
				return null;
			try
			{
				return method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { arg });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
				return null;
			}
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		internal int sceneHandle;
		Transform ownTransform;
		bool dying;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool quiet)
		{
			this.name = name;
			sceneHandle = SceneManager.ActiveHandle;
			all.Add(this);
			ownTransform = (Transform)AddComponentQuiet(typeof(Transform));
		}

		public Transform transform { get { return ownTransform; } }

		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get; internal set; } = true;

		public bool activeInHierarchy { get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

		public string tag { get; set; } = "Untagged";

		public int layer { get; set; }

		public Scene scene { get { return new Scene(transform.root.gameObject.sceneHandle); } }

		public bool CompareTag(string tag) { return this.tag == tag; }

		public void SetActive(bool value)
		{
			if (value == activeSelf)
				return;
			bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
			if (!value && parentActive)
				transform.Activate(false);
			activeSelf = value;
			if (value && parentActive)
				transform.Activate(true);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (!require.m_Type0.IsAbstract && GetComponent(require.m_Type0) == null)
					AddComponent(require.m_Type0);
			var c = AddComponentQuiet(componentType);
			if (c is MonoBehaviour mb && activeInHierarchy)
				mb.Wake();
			return c;
		}

		internal Component AddComponentQuiet(Type componentType)
		{
			if (ownTransform != null && componentType.IsInstanceOfType(ownTransform))
				return ownTransform;
			if (componentType == typeof(RectTransform) && ownTransform != null)
			{
				var rect = new RectTransform();
				rect.gameObject = this;
				ownTransform.ReplaceWith(rect);
				components[components.IndexOf(ownTransform)] = rect;
				ownTransform.destroyed = true;
				ownTransform = rect;
				return rect;
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb)
				PlayerLoop.behaviours.Add(mb);
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
		public Component GetComponent(Type type) { return components.FirstOrDefault(type.IsInstanceOfType); }
		public Component GetComponent(string type) { return components.FirstOrDefault(c => c.GetType().Name == type); }
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return components.OfType<T>().Concat(GetComponentsInChildren<T>(includeInactive)).FirstOrDefault(); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray(); }

		public T GetComponentInParent<T>() { return Ancestors().SelectMany(g => g.components).OfType<T>().FirstOrDefault(); }

		// This object and its descendants, depth first; inactive ones (and what lies under them) only when asked.
		IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				yield break;
			yield return this;
			foreach (Transform child in transform.Children)
				foreach (var g in child.gameObject.Tree(includeInactive))
					yield return g;
		}

		IEnumerable<GameObject> Ancestors()
		{
			for (var t = transform; t != null; t = t.parent)
				if (t.gameObject.activeInHierarchy)
					yield return t.gameObject;
		}

		public void BroadcastMessage(string methodName, object parameter)
		{
			foreach (var mb in GetComponentsInChildren<MonoBehaviour>())
				Messages.Send(mb, methodName, parameter, true);
		}

		public static GameObject Find(string name)
		{
			if (name.Contains('/'))
			{
				var path = name.TrimStart('/');
				int cut = path.IndexOf('/');
				var root = all.FirstOrDefault(g => g.activeInHierarchy && g.transform.parent == null && g.name == (cut < 0 ? path : path.Substring(0, cut)));
				var found = cut < 0 ? root?.transform : root?.transform.Find(path.Substring(cut + 1));
				return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
			}
			return all.FirstOrDefault(g => g.activeInHierarchy && g.name == name);
		}

		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { return all.FirstOrDefault(g => g.activeInHierarchy && g.tag == tag); }

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			foreach (var name in new[] { "MeshFilter", "MeshRenderer", type == PrimitiveType.Sphere ? "SphereCollider" : type == PrimitiveType.Cube ? "BoxCollider" : "MeshCollider" })
			{
				var component = typeof(GameObject).Assembly.GetType("UnityEngine." + name);
				if (component != null)
					go.AddComponent(component);
			}
			return go;
		}

		internal void DestroyTree()
		{
			if (destroyed || dying)
				return;
			dying = true;
			if (activeInHierarchy)
				transform.Activate(false);
			foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true))
			{
				if (mb.awoken)
					Messages.Send(mb, "OnDestroy");
				mb.StopAllCoroutines();
			}
			transform.SetParent(null, false);
			MarkDestroyed();
		}

		void MarkDestroyed()
		{
			foreach (Transform child in transform.Children.ToArray())
				child.gameObject.MarkDestroyed();
			foreach (var c in components)
				c.destroyed = true;
			destroyed = true;
			all.Remove(this);
		}
	}

	public enum PrimitiveType
	{
		Sphere = 0,
		Cube = 3,
		Plane = 4
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject?.transform; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public bool CompareTag(string tag) { return gameObject.CompareTag(tag); }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool enabledSelf = true;

		public bool enabled
		{
			get { return enabledSelf; }
			set
			{
				if (value == enabledSelf)
					return;
				enabledSelf = value;
				if (this is MonoBehaviour mb && mb.awoken && !destroyed && gameObject.activeInHierarchy)
					Messages.Send(mb, value ? "OnEnable" : "OnDisable");
			}
		}

		public bool isActiveAndEnabled { get { return enabledSelf && gameObject != null && gameObject.activeInHierarchy; } }
	}
}
