// Stand-in for Unity (UnityEngine): animation. Curves and gradients evaluate for real; Animator and Animation keep their parameters and the state asked for, nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] List<Keyframe> list = new List<Keyframe>();
		public Keyframe[] keys { get => list.ToArray(); set => list = value.OrderBy(k => k.time).ToList(); }
		public int length => list.Count;
		// cubic Hermite between the keys around the time, clamped outside them
		public float Evaluate(float time)
		{
			if (list.Count == 0) return 0;
			if (time <= list[0].time) return list[0].value;
			var last = list[list.Count - 1];
			if (time >= last.time) return last.value;
			int i = list.FindIndex(k => k.time > time);
			Keyframe a = list[i - 1], b = list[i];
			float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
		// linear between the keys around the time, as Unity's blend mode
		static Vector4 Sample((float t, Vector4 v)[] keys, float time)
		{
			keys = keys.OrderBy(k => k.t).ToArray();
			if (time <= keys[0].t) return keys[0].v;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].t)
					return Vector4.Lerp(keys[i - 1].v, keys[i].v, (time - keys[i - 1].t) / (keys[i].t - keys[i - 1].t));
			return keys[keys.Length - 1].v;
		}
		public Color Evaluate(float time)
		{
			Color c = Sample(colorKeys.Select(k => (k.time, (Vector4)k.color)).ToArray(), time);
			c.a = Sample(alphaKeys.Select(k => (k.time, new Vector4(k.alpha, 0))).ToArray(), time).x;
			return c;
		}
	}

	public class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		readonly Dictionary<AnimationClip, AnimationClip> overrides = new Dictionary<AnimationClip, AnimationClip>();
		public AnimatorOverrideController() { }
		public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		AnimationClip Original(string name) => runtimeAnimatorController?.animationClips.FirstOrDefault(c => c != null && c.name == name);
		public AnimationClip this[string name]
		{
			get { var o = Original(name); return o == null ? null : this[o]; }
			set { var o = Original(name); if (o != null) this[o] = value; }
		}
		public AnimationClip this[AnimationClip clip]
		{
			get => overrides.TryGetValue(clip, out var c) && c != null ? c : clip;
			set => overrides[clip] = value;
		}
		// the old pairs API
		public AnimationClipPair[] clips => (runtimeAnimatorController?.animationClips ?? new AnimationClip[0]).Select(c => new AnimationClipPair { originalClip = c, overrideClip = overrides.TryGetValue(c, out var o) ? o : null }).ToArray();
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
		public float weight { get; internal set; }
	}

	public class AnimationClipPair
	{
		public AnimationClip originalClip;
		public AnimationClip overrideClip;
	}

	public struct AnimatorStateInfo
	{
		internal string stateName;
		public int fullPathHash { get; internal set; }
		public int shortNameHash { get; internal set; }
		public float normalizedTime { get; internal set; }
		public float speed { get; internal set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		// FNV-1a: the same name gives the same id in every run
		public static int StringToHash(string name)
		{
			uint h = 2166136261;
			foreach (char ch in name) h = (h ^ ch) * 16777619;
			return (int)h;
		}
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
		public void SetFloat(int id, float value) { parameters[id] = value; }
		public float GetFloat(int id) => Get<float>(id);
		public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { parameters[id] = value; }
		public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { parameters[id] = false; }
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Enter(stateName, layer, normalizedTime);
		void Enter(string stateName, int layer, float normalizedTime)
		{
			int hash = StringToHash(stateName);
			states[Math.Max(layer, 0)] = new AnimatorStateInfo { stateName = stateName, fullPathHash = hash, shortNameHash = StringToHash(stateName.Substring(stateName.LastIndexOf('.') + 1)), normalizedTime = normalizedTime, speed = 1f };
		}
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => states.TryGetValue(layerIndex, out var s) ? s : default;
		// the clip of the controller named as the state entered on that layer
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			var name = GetCurrentAnimatorStateInfo(layerIndex).stateName;
			var o = runtimeAnimatorController as AnimatorOverrideController;
			var clip = name == null ? null : (o != null ? o.runtimeAnimatorController : runtimeAnimatorController)?.animationClips.FirstOrDefault(c => c != null && name.Substring(name.LastIndexOf('.') + 1) == c.name);
			if (clip != null && o != null) clip = o[clip];
			return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip, weight = 1f } };
		}
		public void Rebind() { parameters.Clear(); states.Clear(); }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class AnimationState
	{
		public string name { get; internal set; }
	}

	// Legacy animation: keeps its clips (a prefab would list them) and which one plays.
	public class Animation : Behaviour
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		string playing;
		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public bool Play(string animation) { if (this[animation] == null) return false; playing = animation; return true; }
	}
}
