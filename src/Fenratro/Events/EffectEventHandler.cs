/*
 * Spawns visual effect prefabs in response to EffectEventArgs. OnEvent loads the prefab, lets
 * EffectPostProcess subscribers adjust the arguments, then creates one instance on the source or
 * one per target. Emitter effects get a MoveTo component that carries them between two attach
 * points. CreateEffect places each instance relative to an attach point, optionally parents it,
 * and schedules its destruction after the clamped duration. It also adds CloseParticle and
 * ClosePointLight so particles stop and lights fade 0.2 seconds before destruction.
 */
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using Fenratro.Animation;

namespace Fenratro.Events
{
    public class EffectEventArgs : EventArgs
    {
        /// <summary>
        /// 父物件
        /// </summary>
        public GameObject Source { get; set; }

        /// <summary>
        /// 持續時間
        /// </summary>
        public float Duration { get; set; }

        /// <summary>
        /// 特效資源路徑
        /// </summary>
        public string PrefabPath { get; set; }

        /// <summary>
        /// 父物件 路徑
        /// </summary>
        public string ParentPath { get; set; }

        /// <summary>
        /// 特效本地座標
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// 特效本地角度
        /// </summary>
        public Vector3 Rotation { get; set; }

        /// <summary>
        /// 特效本地縮放
        /// </summary>
        public Vector3 Scale { get; set; }

        /// <summary>
        /// 忽略父物件
        /// </summary>
        public bool IgnoreParent { get; set; }

        /// <summary>
        /// 忽略父物件角度
        /// </summary>
        public bool IgnoreParentRotation { get; set; }

        /// <summary>
        /// 物件直接指定
        /// </summary>
        public bool IsOnTarget { get; set; }

        /// <summary>
        /// 是否為發射器
        /// </summary>
        public bool IsEmitter { get; set; }

        /// <summary>
        /// 自Target -> Source
        /// </summary>
        public bool IsEmitReverse { get; set; }

        /// <summary>
        /// 是否朝向移動方向
        /// </summary>
        public bool IsEmitForward { get; set; }

        /// <summary>
        /// 綁定點 路徑
        /// </summary>
        public string AttachPointPath { get; set; }

        /// <summary>
        /// 物件列表
        /// </summary>
        public List<GameObject> Target { get; set; }

        /// <summary>
        /// 父物件點位
        /// </summary>
        public AnimalAttachPoint ParentAttachPoint { get; set; }

        /// <summary>
        /// 目標點位
        /// </summary>
        public AnimalAttachPoint TargetAttachPoint { get; set; }

        public EffectEventArgs() : base()
        {
        }
    }

    public class EffectEventHandler : GlobalEventHandler<EffectEventArgs>
    {
        public event Action<EffectEventArgs> EffectPostProcess;

        /// <summary>
        /// Upper bound in seconds on an instance's lifetime; CreateEffect clamps Duration into the
        /// range 0 to 30.
        /// </summary>
        private const float MaxDuration = 30;

        private IResourceProvider resource;

        private GameObjectPool pool;

        public EffectEventHandler(EventRouter router, IResourceProvider resource,
            ICoroutineRunner runner) : base(router)
        {
            this.resource = resource;
            this.pool = new GameObjectPool(runner, "Effect", 50);
        }

        public override void OnEvent(EffectEventArgs e)
        {
            // PrefabPath is only the variable part of the path; it is inserted into the configured
            // format string to build the resource path.
            string path = string.Format(GameConfig.EffectPrefabPathFormat, e.PrefabPath);
            GameObject prefab = resource.Load<GameObject>(path);
            if (prefab == null)
            {
                Logger.LogError($"[{nameof(EffectEventHandler)}] 找不到特效檔，路徑 = {e.PrefabPath}");
                return;
            }

            // Subscribers run before any instance exists and receive the same arguments object, so
            // any change they make shapes every instance created below.
            EffectPostProcess?.Invoke(e);

            if (e.IsOnTarget)
            {
                if (e.Target == null)
                {
                    return;
                }

                for (int i = 0; i < e.Target.Count; i++)
                {
                    if (e.IsEmitter)
                    {
                        // Setting IgnoreParent on the shared arguments leaves emitted instances
                        // unparented so MoveTo can move them in world space. The change stays on
                        // the object for later iterations.
                        e.IgnoreParent = true;
                        Transform from = null;
                        Transform to = null;

                        // Reverse emission swaps the endpoints, so the effect travels from the
                        // target's attach point back to the source.
                        if (e.IsEmitReverse)
                        {
                            from = GetTransform(e.Target[i], e.AttachPointPath, e.TargetAttachPoint);
                            to = GetTransform(e.Source, e.ParentPath, e.ParentAttachPoint);
                        }
                        else
                        {
                            from = GetTransform(e.Source, e.ParentPath, e.ParentAttachPoint);
                            to = GetTransform(e.Target[i], e.AttachPointPath, e.TargetAttachPoint);
                        }

                        // The instance starts on from's object, and CreateEffect resolves an
                        // attach point on it again using ParentPath and ParentAttachPoint.
                        var effect = CreateEffect(from.gameObject, prefab, e).AddComponent<MoveTo>();
                        effect.from = from;
                        effect.to = to;
                        // MoveTo receives the raw Duration, not the clamped value used for the
                        // destroy timer, so travel time and lifetime differ when Duration is
                        // outside 0 to 30.
                        effect.duration = e.Duration;
                        effect.isEmitForward = e.IsEmitForward;
                    }
                    else
                    {
                        // Without emission, each target gets its own instance at its attach point.
                        CreateEffect(e.Target[i], prefab, e);
                    }
                }
            }
            else
            {
                CreateEffect(e.Source, prefab, e);
            }
        }

        private Transform GetTransform(GameObject go, string path, AnimalAttachPoint point)
        {
            Transform parent = null;
            // An AnimalEffectPoint component takes priority and the path is ignored. Otherwise the
            // path is searched under the object, and the object's own transform is used when
            // nothing is found.
            if (go.TryGetComponent(out AnimalEffectPoint comp))
            {
                parent = comp.GetAttachPointTransform(point);
            }
            else
            {
                parent = go.transform.Find(path) ?? go.transform;
            }
            return parent;
        }

        /// <summary>
        /// 創建Effect機制
        /// </summary>
        private GameObject CreateEffect(GameObject parent, GameObject prefab, EffectEventArgs e)
        {
            // Example: a Duration of 5 stays 5, 45 becomes 30, and a negative Duration becomes 0.
            float dur = Mathf.Clamp(e.Duration, 0, MaxDuration);
            Transform attachPoint = GetTransform(parent, e.ParentPath, e.ParentAttachPoint);
            Quaternion rotation = Quaternion.Euler(e.Rotation);

            // Position is an offset in the attach point's rotated frame, not scaled by it, and
            // Rotation is applied after the attach point's rotation. These values are written onto
            // the prefab's transform so the new instance copies that pose.
            prefab.transform.position = attachPoint.position + attachPoint.rotation * e.Position;
            prefab.transform.rotation = attachPoint.rotation * rotation;
            prefab.transform.localScale = e.Scale;

            GameObject ins = prefab.Instantiate();
            // When IgnoreParent is set, the instance stays at the computed world pose and does not
            // follow the attach point.
            if (!e.IgnoreParent)
            {
                ins.transform.SetParent(attachPoint);
                if (e.IgnoreParentRotation)
                {
                    // The rotation is captured once here. The component reapplies it every
                    // LateUpdate, so the effect follows the parent's position but not its later
                    // turns.
                    var tor = ins.AddComponent<IgnoreParentRotation>();
                    tor.rotation = rotation * attachPoint.rotation;
                }
            }

            var particle = ins.GetComponentInChildren<ParticleSystem>();
            var light = ins.GetComponentInChildren<Light>();
            if (particle)
            {
                // Particles stop emitting 0.2 s before the destroy timer, and lights fade over
                // that same 0.2 s. For a Duration of 5, fading starts at 4.8 s and the instance is
                // destroyed at 5 s. Lights are faded only when a particle system exists.
                particle.gameObject.AddComponent<CloseParticle>().duration = dur - 0.2f;
                if (light)
                {
                    particle.gameObject.AddComponent<ClosePointLight>().duration = dur - 0.2f;
                }
            }

            // Destroys the whole instance after dur seconds, whether or not MoveTo has finished.
            GameObject.Destroy(ins, dur);

            return ins;
        }

        public class IgnoreParentRotation : MonoBehaviour
        {
            public Quaternion rotation;

            /// <summary>
            /// Runs after the parent has moved each frame, overriding any rotation inherited from
            /// it.
            /// </summary>
            private void LateUpdate()
            {
                transform.rotation = rotation;
            }
        }

        public class MoveTo : MonoBehaviour
        {
            public Transform from;

            public Transform to;

            public bool isEmitForward;

            public float duration;
            private float time;

            public void Update()
            {
                //计算当前时间在总时间中的比例
                float t = time / duration;

                // Turns the effect toward the target's current position before this frame's move.
                if (isEmitForward)
                {
                    transform.forward = (to.position - transform.position).normalized;
                }

                //根据当前时间比例进行插值计算，并更新物体的位置
                transform.position = Vector3.Lerp(from.position, to.position, t);

                //更新当前时间
                time += Time.deltaTime;
                // Lerping between live Transform positions lets the effect follow endpoints that
                // move during flight. Once time passes duration, only this component is removed,
                // and the object stays at its last position until the destroy timer fires.
                if (time > duration)
                {
                    GameObject.Destroy(this);
                }
            }
        }

        public class CloseParticle : MonoBehaviour
        {
            public float duration = 1;

            private ParticleSystem[] particle;

            private void Awake()
            {
                particle = GetComponentsInChildren<ParticleSystem>();
                // With no particle system below it, the component disables itself so Start is not
                // run, and then removes itself.
                if (particle.Length == 0)
                {
                    this.enabled = false;
                    GameObject.Destroy(this);
                }
            }

            private IEnumerator Start()
            {
                yield return new WaitForSeconds(duration);
                for (int i = 0; i < particle.Length; i++)
                {
                    // StopEmitting halts new particles but lets existing ones live out their
                    // lifetime, including those in child systems.
                    particle[i].Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
            }
        }

        public class ClosePointLight : MonoBehaviour
        {
            public float duration = 1;

            private Light[] light;

            private void Awake()
            {
                light = GetComponentsInChildren<Light>();
                if (light.Length == 0)
                {
                    this.enabled = false;
                    GameObject.Destroy(this);
                }
            }

            private IEnumerator Start()
            {
                yield return new WaitForSeconds(duration);
                for (int i = 0; i < light.Length; i++)
                {
                    // DOTween's DOIntensity fades each light to zero over 0.2 s, matching the gap
                    // before the instance is destroyed.
                    light[i].DOIntensity(0, 0.2f);
                }
            }
        }
    }
}
