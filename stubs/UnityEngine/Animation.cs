// Stand-in for Unity (UnityEngine): animation. Curves and gradients evaluate for real; Animator and Animation keep their parameters and the state asked for, nothing is animated.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public struct Keyframe
	{
		public Keyframe(float time, float value) : this(time, value, 0, 0) { }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
		public float time { get; set; }
		public float value { get; set; }
		public float inTangent { get; set; }
		public float outTangent { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> list = new List<Keyframe>();
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public Keyframe[] keys { get => list.ToArray(); set => list = value.OrderBy(k => k.time).ToList(); }
		public int length => list.Count;
		public Keyframe this[int index] => list[index];
		public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
		public int AddKey(Keyframe key)
		{
			int i = list.FindIndex(k => k.time >= key.time);
			if (i >= 0 && list[i].time == key.time) return -1;
			if (i < 0) i = list.Count;
			list.Insert(i, key);
			return i;
		}
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float t = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, t), new Keyframe(timeEnd, valueEnd, t, 0));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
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
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
		static float Blend<T>(T[] keys, Func<T, float> time, Func<T, float> value, float t, out int i)
		{
			var sorted = keys.OrderBy(time).ToArray();
			i = 0;
			if (t <= time(sorted[0])) return 0;
			if (t >= time(sorted[sorted.Length - 1])) { i = sorted.Length - 1; return 0; }
			while (time(sorted[i + 1]) < t) i++;
			return (t - time(sorted[i])) / (time(sorted[i + 1]) - time(sorted[i]));
		}
		public Color Evaluate(float time)
		{
			var ck = colorKeys.OrderBy(k => k.time).ToArray();
			var ak = alphaKeys.OrderBy(k => k.time).ToArray();
			float f = Blend(ck, k => k.time, k => 0, time, out int i);
			var c = i + 1 < ck.Length ? Color.Lerp(ck[i].color, ck[i + 1].color, f) : ck[i].color;
			float g = Blend(ak, k => k.time, k => 0, time, out int j);
			c.a = j + 1 < ak.Length ? Mathf.Lerp(ak[j].alpha, ak[j + 1].alpha, g) : ak[j].alpha;
			return c;
		}
	}

	public class Motion : Object { }

	public sealed class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
		public string stringParameter { get; set; }
		public float floatParameter { get; set; }
		public int intParameter { get; set; }
		public Object objectReferenceParameter { get; set; }
	}

	public class AnimationClip : Motion
	{
		readonly List<AnimationEvent> list = new List<AnimationEvent>();
		public float length { get; set; }
		public float frameRate { get; set; } = 60f;
		public bool legacy { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationEvent[] events { get => list.ToArray(); set { list.Clear(); list.AddRange(value); } }
		public void AddEvent(AnimationEvent evt) { list.Add(evt); }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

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
		public int overridesCount => runtimeAnimatorController?.animationClips.Length ?? 0;
		public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> list)
		{
			list.Clear();
			foreach (var c in runtimeAnimatorController?.animationClips ?? new AnimationClip[0])
				list.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, overrides.TryGetValue(c, out var o) ? o : null));
		}
		public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> list)
		{
			foreach (var kv in list)
				overrides[kv.Key] = kv.Value;
		}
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
		public float length { get; internal set; }
		public float speed { get; internal set; }
		public bool IsName(string name) => stateName != null && (stateName == name || stateName.EndsWith("." + name) || name.EndsWith("." + stateName));
		public bool IsTag(string tag) => false;
	}

	public class Avatar : Object { }

	public class Animator : Behaviour
	{
		static readonly Dictionary<string, int> hashes = new Dictionary<string, int>();
		readonly Dictionary<int, object> parameters = new Dictionary<int, object>();
		readonly Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();
		public static int StringToHash(string name)
		{
			if (!hashes.TryGetValue(name, out var id))
				hashes[name] = id = name.GetHashCode();
			return id;
		}
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public Avatar avatar { get; set; }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		T Get<T>(int id) => parameters.TryGetValue(id, out var v) && v is T t ? t : default;
		public void SetFloat(string name, float value) { parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value) { parameters[id] = value; }
		public void SetFloat(string name, float value, float dampTime, float deltaTime) { parameters[StringToHash(name)] = value; }
		public void SetFloat(int id, float value, float dampTime, float deltaTime) { parameters[id] = value; }
		public float GetFloat(string name) => Get<float>(StringToHash(name));
		public float GetFloat(int id) => Get<float>(id);
		public void SetBool(string name, bool value) { parameters[StringToHash(name)] = value; }
		public void SetBool(int id, bool value) { parameters[id] = value; }
		public bool GetBool(string name) => Get<bool>(StringToHash(name));
		public bool GetBool(int id) => Get<bool>(id);
		public void SetInteger(string name, int value) { parameters[StringToHash(name)] = value; }
		public void SetInteger(int id, int value) { parameters[id] = value; }
		public int GetInteger(string name) => Get<int>(StringToHash(name));
		public int GetInteger(int id) => Get<int>(id);
		public void SetTrigger(string name) { parameters[StringToHash(name)] = true; }
		public void SetTrigger(int id) { parameters[id] = true; }
		public void ResetTrigger(string name) { parameters[StringToHash(name)] = false; }
		public void ResetTrigger(int id) { parameters[id] = false; }
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) => Enter(stateName, layer, normalizedTime);
		public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) => Enter(stateName, layer, normalizedTimeOffset);
		public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) => Enter(stateName, layer, 0f);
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
		public void Update(float deltaTime) { }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float speed { get; set; } = 1f;
		public float time { get; set; }
		public float normalizedTime { get; set; }
		public float length => clip != null ? clip.length : 0f;
	}

	// Legacy animation: keeps its clips and which one plays; a clip plays until Stop.
	public class Animation : Behaviour, IEnumerable<AnimationState>
	{
		readonly List<AnimationState> states = new List<AnimationState>();
		string playing;
		public AnimationClip clip { get; set; }
		public bool isPlaying => playing != null;
		public AnimationState this[string name] => states.FirstOrDefault(s => s.name == name);
		public void AddClip(AnimationClip clip, string newName) { states.RemoveAll(s => s.name == newName); states.Add(new AnimationState { clip = clip, name = newName }); }
		public AnimationClip GetClip(string name) => this[name]?.clip;
		public bool Play() { if (clip == null) return false; playing = clip.name; return true; }
		public bool Play(string animation) { if (this[animation] == null) return false; playing = animation; return true; }
		public void CrossFade(string animation, float fadeLength = 0.3f) { Play(animation); }
		public bool IsPlaying(string name) => playing == name;
		public void Stop() { playing = null; }
		public void Stop(string name) { if (playing == name) playing = null; }
		public IEnumerator<AnimationState> GetEnumerator() => states.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
