/*
 * Wraps one pooled character GameObject and rebuilds its look by copying skinned meshes and bones
 * from pooled prefabs and by parenting accessories and weapons onto named attach-point transforms.
 * The constructor indexes child transforms by name, blend shapes by name, and dynamic-bone
 * colliders by name; every later lookup resolves enum member names through those maps. Apply and
 * ApplyAsync pick random choices from an AppearanceItem, swap renderer parts through _ChangePart
 * and CopySkinnedMeshRenderer, then set colours, morphs, scars, wrinkle and obesity.
 * SetCharacterData subscribes to equipment and property events and routes them to weapon and
 * clothing swaps, which the RemoveAttach coroutine runs after stripping attachments. Pooled
 * prefabs and objects are recorded in two reference lists so OnDisabled can return them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using RealisticEyeMovements;
using RootMotion.FinalIK;
using UnityEngine;

namespace Fenratro.Features.Wearing
{
    public class AvatarComponent : IGameComponent, Artemis.Interface.IComponent
    {
        /// <summary>
        /// The instance all lookups are built from; OnDisabled returns it to the pool using
        /// isDeletePool and then sets it to null.
        /// </summary>
        GameObject rootObj;
        bool isDeletePool;

        //IK
        FullBodyBipedIK fbbik;
        /// <summary>
        /// The ground IK component; it may be absent, so SetIK checks it for null before toggling
        /// it.
        /// </summary>
        GrounderFBBIK gfbbik;
        /// <summary>
        /// Read only by ResetEyelids, which needs it to be present and disabled.
        /// </summary>
        EyeAndHeadAnimator eyeAndHeadAnimator;

        //Model
        List<string> prefabsReferences = new List<string>();

        //EquipModel
        List<GameObject> gameObjectReferences = new List<GameObject>();

        /// <summary>
        /// Child transforms keyed by GameObject name. Both indexers look up enum member names here,
        /// so attach points and renderers are found only if a child has exactly that name.
        /// CopySkinnedMeshRenderer and _ChangePart add and remove entries for bones they create or
        /// destroy.
        /// </summary>
        Dictionary<string, Transform> transforms = new Dictionary<string, Transform>();
        /// <summary>
        /// Maps each blend-shape name to the renderer and shape index found at construction.
        /// Because entries are added with Add, shape names must be unique across all parts.
        /// </summary>
        Dictionary<string, KeyValuePair<SkinnedMeshRenderer, int>> morphControl = new Dictionary<string, KeyValuePair<SkinnedMeshRenderer, int>>();
        /// <summary>
        /// The DynamicBone components that CopySkinnedMeshRenderer created on this avatar.
        /// SetDynaminBone and SetDynamicBoneForce act only on the components in this list.
        /// </summary>
        List<DynamicBone> dynamicBones = new List<DynamicBone>();
        /// <summary>
        /// Colliders keyed by name. ChangePart selects colliders from this map by bone name, and
        /// CopySkinnedMeshRenderer replaces or adds entries when a new part brings its own
        /// colliders.
        /// </summary>
        Dictionary<string, DynamicBoneCollider> dynamicBoneColliders = new Dictionary<string, DynamicBoneCollider>();

        /// <summary>
        /// For each renderer part, the names of bones that were created on this avatar because its
        /// skeleton lacked them. _ChangePart reads this list to destroy the bones that the next
        /// mesh no longer uses.
        /// </summary>
        Dictionary<RendererType, List<string>> extraBone = new Dictionary<RendererType, List<string>>();

        /// <summary>
        /// Holds the weapon instance attached for each equip slot. ChangeWeapon adds an entry only
        /// after RemoveWeapon has cleared that slot, so Add cannot meet a duplicate key.
        /// </summary>
        Dictionary<EquipType, GameObject> equipments = new Dictionary<EquipType, GameObject>();
        /// <summary>
        /// Holds the "ha_Hand" child that ChangeWeapon detached from a weapon and re-parented to
        /// another attach point. RemoveWeapon returns it separately because it is no longer under
        /// the weapon.
        /// </summary>
        Dictionary<EquipType, GameObject> weaponBodies = new Dictionary<EquipType, GameObject>();
        /// <summary>
        /// Set by OnEnabled and cleared by OnDisabled.
        /// </summary>
        Artemis.Entity entity;

        //層數錯誤的問題
        int layer = int.MinValue;

        /// <summary>
        /// Holds the quiver attached by EquipQuiver. Both clearing paths of ChangePart and
        /// ChangePartAsync set this to null when they remove the quiver, so a later EquipQuiver
        /// attaches a new one.
        /// </summary>
        GameObject quiver;

        /// <summary>
        /// Hash of the character data currently subscribed to, or int.MinValue when none is set.
        /// CheckCharacter compares against this value so that setting the same data twice does not
        /// subscribe twice.
        /// </summary>
        int _lastHash = int.MinValue;

        /// <summary>
        /// go must be non-null. Components that go lacks stay null and are checked before use.
        /// </summary>
        public AvatarComponent(GameObject go, bool isDeletePool = false)
        {
            this.isDeletePool = isDeletePool;

            rootObj = go;
            fbbik = go.GetComponent<FullBodyBipedIK>();
            gfbbik = go.GetComponent<GrounderFBBIK>();
            eyeAndHeadAnimator = go.GetComponent<EyeAndHeadAnimator>();
            dynamicBones.Clear();
            // IK starts off; callers turn it on explicitly through SetIK.
            SetIK(false);

            transforms.Clear();
            // Called without includeInactive, so children that are inactive at construction are
            // not indexed and are invisible to both indexers.
            Transform[] ts = go.transform.GetComponentsInChildren<Transform>();
            for (int i = 0; i < ts.Length; i++)
            {
                if (ts[i] == null)
                    continue;
                // When several children share a name, the first one returned wins, and the rest
                // cannot be reached by name.
                if (!transforms.ContainsKey(ts[i].name))
                {
                    transforms.Add(ts[i].name, ts[i]);
                }
            }

            // Walks every RendererType except none. For each renderer found, the loop registers
            // its blend shapes and gives it an empty extra-bone list.
            var values = EnumCacheFor<RendererType>.Members;
            for (int i = 0; i < values.Count; i++)
            {
                var part = values[i].value;
                if (part == RendererType.none)
                {
                    continue;
                }
                // The indexer finds the transform named after the enum member and returns its
                // SkinnedMeshRenderer. A missing transform or missing component is logged here and
                // the part is skipped.
                SkinnedMeshRenderer renderer = this[part];
                if (renderer == null)
                {
                    Logger.LogError($"{nameof(AvatarComponent)} : Can't find {part}");
                    continue;
                }
                
                // A renderer without a mesh contributes no blend shapes. It still gets an
                // extra-bone list so that a later _ChangePart can record bones for it.
                if (renderer.sharedMesh == null)
                {
                    extraBone.Add(part, new List<string>());
                    continue;
                }

                // For example, if the body0 renderer has shapes named "a" and "b", the loop sets
                // morphControl["a"] = (body0 renderer, 0) and morphControl["b"] = (body0 renderer,
                // 1).
                for (int j = 0; j < renderer.sharedMesh.blendShapeCount; j++)
                {
                    string shapeName = this[part].sharedMesh.GetBlendShapeName(j);
                    KeyValuePair<SkinnedMeshRenderer, int> kvp = new KeyValuePair<SkinnedMeshRenderer, int>(this[part], j);
                    morphControl.Add(shapeName, kvp);
                }

                // _ChangePart reads extraBone[part] only after this[part] is non-null, so each
                // renderer it can reach has an entry from this loop.
                extraBone.Add(part, new List<string>());
            }

            //Dynamicbone

            DynamicBoneCollider[] DBCs = go.GetComponentsInChildren<DynamicBoneCollider>();
            for (int i = 0; i < DBCs.Length; i++)
            {
                // Add requires collider GameObject names to be unique under the root.
                dynamicBoneColliders.Add(DBCs[i].name, DBCs[i]);
            }
        }

        /// <summary>
        /// Synchronous appearance setup. ModelName must be non-null, and only names starting with
        /// "ma", "wa" or "ka" are applied; any other name returns without changing anything.
        /// </summary>
        public void Apply(AppearanceItem appearance)
        {
            if (appearance == null)
                return;
            string modelName = appearance.ModelName;
            if (!modelName.StartsWith("ma") && !modelName.StartsWith("wa") && !modelName.StartsWith("ka"))
                return;

            var hair = appearance.Hair.Random();
            var body = appearance.Body.Random();
            var feet = appearance.Feet.Random();
            var foot = appearance.Foot.Random();

            // Each part path repeats the chosen name, so a hair choice "h1" loads
            // "Character/h1/Prefab/h1.prefab". Empty choices leave that part as it is.
            if (!string.IsNullOrEmpty(appearance.Head))
                ChangePart(RendererType.head0, string.Format("Character/{0}/Prefab/{1}.prefab", appearance.Head, appearance.Head));
            if (!string.IsNullOrEmpty(hair))
                ChangePart(RendererType.hair, string.Format("Character/{0}/Prefab/{1}.prefab", hair, hair));
            if (!string.IsNullOrEmpty(body))
                ChangePart(RendererType.body0, string.Format("Character/{0}/Prefab/{1}.prefab", body, body));
            if (!string.IsNullOrEmpty(feet))
                ChangePart(RendererType.feet0, string.Format("Character/{0}/Prefab/{1}.prefab", feet, feet));
            if (!string.IsNullOrEmpty(foot))
                ChangePart(RendererType.foot0, string.Format("Character/{0}/Prefab/{1}.prefab", foot, foot));

            // The beard is attached before the wearing items because ChangeWearing clears each
            // attach point first, and that clearing skips children named with "beard" under
            // ha_Head_F.
            var wear = appearance.Wearing.Random();
            if (wear != null)
            {
                ChangeBeard(wear.Beard);
                ChangeWearing(wear.WearParams);
            }

            var hairColor = appearance.HairColor;
            var bodyColor = appearance.BodyColor;
            var feetColor = appearance.FeetColor;
            var footColor = appearance.FootColor;
            var skinColor = appearance.SkinColor;
            // A non-empty Colors list replaces all five base colours with one randomly chosen set,
            // so the colours are never mixed from two sources.
            if (appearance.Colors != null && appearance.Colors.Count > 0)
            {
                var config = appearance.Colors.Random();
                hairColor = config.HairColor;
                bodyColor = config.BodyColor;
                feetColor = config.FeetColor;
                footColor = config.FootColor;
                skinColor = config.SkinColor;
            }

            // Colours go to the body, feet and foot renderers, not to the body0/feet0/foot0
            // renderers; those receive skin colour in the loop below.
            ChangeHairColor(hairColor);
            ChangePartColor(RendererType.body, bodyColor);
            ChangePartColor(RendererType.feet, feetColor);
            ChangePartColor(RendererType.foot, footColor);

            Dictionary<string, float> morphParams = new Dictionary<string, float>();
            var config1 = appearance.Morph.Random();
            if (config1 != null)
            {
                // MorphCodeDes is a comma list of alternating name and value. "x,0.5,y,20" becomes
                // {x: 0.5, y: 20}; invariant culture makes "0.5" parse the same in every locale,
                // and a repeated name makes Add throw.
                var parsed = config1.MorphCodeDes.Split(new[] {','},
                    StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < parsed.Length; i += 2)
                {
                    morphParams.Add(parsed[i],
                        float.Parse(parsed[i + 1], CultureInfo.InvariantCulture));
                }

                ApplyMorph(morphParams);
            }

            foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
            {
                // Only renderer types whose enum name contains "0" get skin colour, scars, wrinkle
                // and obesity.
                if (!type.ToString().Contains("0")) continue;
                ChangeSkinColor(type, skinColor);
                float f_02_btype = 0f;

                ChangeScar(type, appearance.ScaeParams, f_02_btype, appearance.Lips, appearance.MakeUp);
                ChangeWrinkle(type, appearance.Wrinkle);
                ChangeObesity(type, appearance.Obesity);
            }

            //關閉DynimcBone
            SetDynaminBone(false);
        }

        /// <summary>
        /// Attaches one accessory per attach point. Entries with an empty value are skipped, and
        /// each other slot is cleared before its new accessory is added.
        /// </summary>
        public void ChangeWearing(Dictionary<AttachPointType, string> dictionary)
        {
            foreach (var kvp in dictionary)
            {
                if (kvp.Value == string.Empty) continue;
                ChangePart(kvp.Key, string.Empty);
                // Hand attach points load from the All_Weapon folder and every other attach point
                // loads from All_Accessories, for example
                // "Character/All_Accessories/Prefab/{value}.prefab".
                if (kvp.Key == AttachPointType.ha_Hand_L || kvp.Key == AttachPointType.ha_Hand_R)
                {
                    ChangePart(kvp.Key, string.Format("Character/All_Weapon/Prefab/{0}.prefab", kvp.Value));
                }
                else
                {
                    ChangePart(kvp.Key, string.Format("Character/All_Accessories/Prefab/{0}.prefab", kvp.Value));
                }
            }
        }

        /// <summary>
        /// Resolves an attach point by its enum name in the transform map. It returns null when no
        /// child had that name at construction.
        /// </summary>
        public Transform this[AttachPointType index]
        {
            get
            {
                string key = index.ToString();
                if (transforms.ContainsKey(key))
                {
                    return transforms[key];
                }

                return null;
            }
        }

        /// <summary>
        /// Stores the owning entity and starts both reference lists empty. OnDisabled later returns
        /// whatever was recorded in them.
        /// </summary>
        public void OnEnabled(Artemis.Entity e)
        {
            entity = e;
            prefabsReferences.Clear();
            gameObjectReferences.Clear();
        }

        /// <summary>
        /// Returns pooled prefabs by path, then pooled objects, then the root itself. Clearing
        /// rootObj and entity afterwards means this instance should not be used again.
        /// </summary>
        public void OnDisabled(Artemis.Entity e)
        {
            for (int i = 0; i < prefabsReferences.Count; i++)
            {
                ObjectPoolManager.Instance.ReturnPrefabToPool(prefabsReferences[i]);
            }

            prefabsReferences.Clear();
            for (int i = 0; i < gameObjectReferences.Count; i++)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(gameObjectReferences[i]);
            }

            gameObjectReferences.Clear();

            ObjectPoolManager.Instance.ReturnObjectToPool(rootObj, isDeletePool);
            rootObj = null;
            entity = null;
        }

        /// <summary>
        /// Null entries, such as destroyed components, are skipped. The flag is recorded even when
        /// the list is empty.
        /// </summary>
        public void SetDynaminBone(bool enable)
        {
            for (int i = 0; i < dynamicBones.Count; i++)
            {
                if (dynamicBones[i] == null) continue;
                dynamicBones[i].enabled = enable;
            }

            DynamicBoneEnabled = enable;
        }

        /// <summary>
        /// Affects only the bones in the list now. Bones that a later part swap creates do not
        /// receive this force.
        /// </summary>
        public void SetDynamicBoneForce(Vector3 force)
        {
            for (int i = 0; i < dynamicBones.Count; i++)
            {
                if (dynamicBones[i] == null) continue;
                dynamicBones[i].m_Force = force;
            }
        }

        public bool IKEnabled { get; private set; }
        public bool DynamicBoneEnabled { get; private set; }

        /// <summary>
        /// Missing IK components are skipped, but IKEnabled still records the requested state.
        /// </summary>
        public void SetIK(bool enable)
        {
            if (fbbik != null)
                fbbik.enabled = enable;
            if (gfbbik != null)
                gfbbik.enabled = enable;

            IKEnabled = enable;
        }

        /// <summary>
        /// Acts only when the eye animator exists but is disabled, and then sets all three eyelid
        /// values to zero.
        /// </summary>
        public void ResetEyelids()
        {
            if (eyeAndHeadAnimator != null && !eyeAndHeadAnimator.enabled)
            {
                eyeAndHeadAnimator.controlData.UpdateEyelids(0, 0, 0);
            }
        }

        /// <summary>
        /// The inner null check matters because a destroyed Unity object compares equal to null
        /// while its dictionary entry still exists.
        /// </summary>
        public SkinnedMeshRenderer this[RendererType index]
        {
            get
            {
                var key = index.ToString();
                if (transforms.ContainsKey(key))
                {
                    if (transforms[key] == null)
                    {
                        return null;
                    }

                    return transforms[key].GetComponent<SkinnedMeshRenderer>();
                }

                return null;
            }
        }

        /// <summary>
        /// Static, so every AvatarComponent shares one table, loaded lazily from the config file on
        /// first use.
        /// </summary>
        static Dictionary<string, string> _morphTable;
        static Dictionary<string, string> MorphTable
        {
            get
            {
                if (_morphTable == null)
                {
                    // The file is tab-separated text. Lines starting with either of the two header
                    // prefixes are skipped; the rest map column 0 to column 2. A row needs at
                    // least three columns, and a repeated key makes Add throw.
                    byte[] ss = Game.Resource.LoadBytes("Config/MorphFormatter.txt");
                    string result = Encoding.UTF8.GetString(ss);
                    _morphTable = new Dictionary<string, string>();
                    using (StringReader sr = new StringReader(result))
                    {
                        string txt = string.Empty;
                        while ((txt = sr.ReadLine()) != null)
                        {
                            if (txt.StartsWith("類型") || txt.StartsWith("morpher"))
                                continue;
                            string[] s = txt.Split('\t');
                            if (string.IsNullOrEmpty(s[0]))
                                continue;
                            _morphTable.Add(s[0], s[2]);
                        }
                    }
                }

                return _morphTable;
            }
        }

        /// <summary>
        /// First sets the shapes registered at construction directly by name, then runs the
        /// table-driven pass over body, feet and attach-point children, and finally runs a pass
        /// over the renderers under the beard.
        /// </summary>
        public void ApplyMorph(Dictionary<string, float> morphParams)
        {
            if (morphParams == null)
                return;
            foreach (var kvp in morphParams)
            {
                if (morphControl.ContainsKey(kvp.Key))
                {
                    try
                    {
                        // Stored entries can go stale because a part swap may destroy a renderer
                        // or replace its sharedMesh.
                        if (morphControl[kvp.Key].Key == null)
                        {
                            continue;
                        }

                        if (morphControl[kvp.Key].Key.sharedMesh == null)
                        {
                            continue;
                        }

                        int v = morphControl[kvp.Key].Value;
                        // The shape index was recorded against the old mesh. If a swap left the
                        // renderer with fewer shapes, for example index 5 against a mesh with 3,
                        // the weight is skipped instead of written.
                        if (morphControl[kvp.Key].Key.sharedMesh.blendShapeCount > v)
                        {
                            morphControl[kvp.Key].Key
                                .SetBlendShapeWeight(
                                    v,
                                    kvp.Value);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex);
                    }
                }
            }

            // This pass also reaches renderers created after construction and shape names that
            // resolve through the alias table.
            ApplyMorph(morphParams, MorphTable);
            if (this[AttachPointType.ha_Head_F] == null)
                return;
            // The beard is found by its exact name under ha_Head_F, and its renderers are morphed
            // by the same alias rules.
            var beard = this[AttachPointType.ha_Head_F].transform.Find("ma00000_beard");
            if (beard != null)
            {
                SkinnedMeshRenderer[] renderers =
                    beard.GetComponentsInChildren<SkinnedMeshRenderer>();
                if (renderers == null)
                    return;
                _ApplyMorph(renderers, morphParams, MorphTable);
            }
        }

        /// <summary>
        /// Applies morphs through an alias table to the body and feet renderers and to the
        /// renderers under each attach point that has children.
        /// </summary>
        public void ApplyMorph(Dictionary<string, float> morphParams, Dictionary<string, string> data)
        {
            SkinnedMeshRenderer[] renderers =
                new SkinnedMeshRenderer[] {this[RendererType.body]};
            _ApplyMorph(renderers, morphParams, data);
            renderers =
                new SkinnedMeshRenderer[] {this[RendererType.feet]};
            _ApplyMorph(renderers, morphParams, data);
            foreach (AttachPointType type in Enum.GetValues(typeof(AttachPointType)))
            {
                var o = this[type];
                if (o == null)
                    continue;
                if (o.transform.childCount <= 0)
                    continue;
                // On ha_Head_F, when a child named "ma00000_beard" exists and there are at least
                // two children, only the renderers under child index 1 are morphed here.
                if (type == AttachPointType.ha_Head_F && o.transform.Find("ma00000_beard") != null &&
                    o.transform.childCount > 1)
                    o = o.GetChild(1);
                if (o == null)
                {
                    Logger.Log($"{nameof(AvatarComponent)} : Can't find {type}");
                    continue;
                }

                renderers = o.GetComponentsInChildren<SkinnedMeshRenderer>();
                _ApplyMorph(renderers, morphParams, data);
            }
        }

        /// <summary>
        /// For each blend shape, the name is used as a key. When morphParams lacks it, the alias
        /// chain in data is followed until a name hits, a mapping is empty, or a name is missing
        /// from data. For example, with table s1→s2 and s2→s3 and params {s3: 40}, shape s1 gets
        /// weight 40. The chain must end for the loop to finish.
        /// </summary>
        public void _ApplyMorph(SkinnedMeshRenderer[] renderers, Dictionary<string, float> morphParams,
            Dictionary<string, string> data)
        {
            if (renderers == null || renderers.Length == 0)
                return;
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null || renderers[i].sharedMesh == null)
                    continue;
                for (int j = 0; j < renderers[i].sharedMesh.blendShapeCount; j++)
                {
                    string orign = renderers[i].sharedMesh.GetBlendShapeName(j);
                    if (!morphParams.ContainsKey(orign))
                    {
                        while (data.ContainsKey(orign))
                        {
                            if (data[orign] == string.Empty)
                                break;
                            orign = data[orign];
                            if (morphParams.ContainsKey(orign))
                                break;
                        }
                    }

                    // A name that resolves to nothing leaves that shape's weight unchanged.
                    if (morphParams.ContainsKey(orign))
                    {
                        renderers[i].SetBlendShapeWeight(j, morphParams[orign]);
                    }
                }
            }
        }

        public void AddAssetReference(string accessoryName = "")
        {
        }

        /// <summary>
        /// With an empty name, this removes every child of the attach point and returns null; a
        /// beard on ha_Head_F is kept. Otherwise it takes an instance from the pool, parents it to
        /// the attach point, matches the layer, and wires dynamic-bone colliders by region.
        /// </summary>
        public GameObject ChangePart(AttachPointType part, string accessoryName = "")
        {
            if (string.IsNullOrEmpty(accessoryName))
            {
                if (this[part] != null)
                {
                    var childCount = this[part].transform.childCount;
                    if (childCount > 0)
                    {
                        // Each removed child is returned to the pool and dropped from
                        // gameObjectReferences.
                        for (int i = 0; i < childCount; i++)
                        {
                            var child = this[part].transform.GetChild(i);
                            if (part == AttachPointType.ha_Head_F && child.name.Contains("beard"))
                            {
                                continue;
                            }

                            ObjectPoolManager.Instance.ReturnObjectToPool(child.gameObject);
                            gameObjectReferences.Remove(child.gameObject);
                            // Clearing quiver here lets EquipQuiver attach a new one later.
                            if (child.gameObject == quiver)
                            {
                                quiver = null;
                            }
                            Logger.Log($"<移除> {part} , {child.name}");
                        }
                    }
                }

                return null;
            }

            var accessory = ObjectPoolManager.Instance.GetObjectFromPool(accessoryName);
            if (accessory == null)
            {
                return null;
            }

            // The instance is recorded before the attach-point check and unrecorded on failure, so
            // the reference list matches what is actually attached.
            gameObjectReferences.Add(accessory);
            // The prefab's local scale is saved because setting transform.parent keeps world
            // scale, which changes localScale under a scaled bone. It is restored after parenting.
            var localScale = accessory.transform.localScale;
            if (this[part] == null)
            {
                Logger.LogError("Part of " + part + " not found !!");
                gameObjectReferences.Remove(accessory);
                ObjectPoolManager.Instance.ReturnObjectToPool(accessory);
                return null;
            }
            accessory.transform.parent = this[part].transform;
            accessory.transform.localPosition = Vector3.zero;
            accessory.transform.localRotation = Quaternion.identity;
            accessory.transform.localScale = localScale;
            if (this[part])
            {
                // The lambda passed to Traversal copies the attach point's layer onto each
                // transform it visits, so the accessory renders with the avatar's layer.
                accessory.transform.Traversal(child => { child.gameObject.layer = this[part].gameObject.layer; });
            }
            else
            {
                Logger.LogError("Part of " + part + " SkinnedMeshRenderer not found !!");
            }

            // Collects the named body colliders that exist on this avatar. Names with no collider
            // are silently skipped.
            List<DynamicBoneCollider> colliders = new List<DynamicBoneCollider>();
            void addColliders(string name)
            {
                if (dynamicBoneColliders.ContainsKey(name))
                {
                    colliders.Add(dynamicBoneColliders[name]);
                }
            }

            // Chooses the colliders by attach region. Head attach points use spine, neck, head,
            // clavicle and upper-arm colliders; pelvis attach points use pelvis, spine, thigh and
            // calf colliders. Clavicle and unlisted attach points get none.
            switch (part)
            {
                case AttachPointType.ha_Head_F:
                case AttachPointType.ha_Head_L:
                case AttachPointType.ha_Head_R:
                    addColliders("Bip001 Spine");
                    addColliders("Bip001 Spine1");
                    addColliders("Bip001 Neck");
                    addColliders("Bip001 Head");
                    addColliders("Bip001 L Clavicle");
                    addColliders("Bip001 R Clavicle");
                    addColliders("Bip001 L UpperArm");
                    addColliders("Bip001 R UpperArm");
                    break;
                case AttachPointType.ha_UpperArm_L:
                case AttachPointType.ha_UpperArm_R:
                    addColliders("Bip001 Pelvis");
                    addColliders("Bip001 Spine");
                    addColliders("Bip001 Spine1");
                    break;
                case AttachPointType.ha_Spine1_F:
                    addColliders("Bip001 Spine");
                    addColliders("Bip001 Spine1");
                    break;
                case AttachPointType.ha_Spine1_B:
                case AttachPointType.ha_Spine1_BL:
                case AttachPointType.ha_Spine1_BR:
                    addColliders("Bip001 Spine");
                    addColliders("Bip001 Spine1");
                    addColliders("Bip001 Pelvis");
                    break;
                case AttachPointType.ha_Pelvis_F:
                case AttachPointType.ha_Pelvis_L:
                case AttachPointType.ha_Pelvis_R:
                case AttachPointType.ha_Pelvis_B:
                case AttachPointType.ha_Pelvis_BL:
                case AttachPointType.ha_Pelvis_BR:
                    addColliders("Bip001 Pelvis");
                    addColliders("Bip001 Spine");
                    addColliders("Bip001 L Thigh");
                    addColliders("Bip001 R Thigh");
                    addColliders("Bip001 L Calf");
                    addColliders("Bip001 R Calf");
                    break;
                case AttachPointType.ha_Clavicle_L:
                    break;
                case AttachPointType.ha_Clavicle_R:
                    break;
                default:
                    break;
            }

            // Every DynamicBone in the accessory receives the same list instance. If no collider
            // was found, the colliders copied from the prefab are kept.
            if (colliders.Count > 0)
            {
                DynamicBone[] DBs = accessory.GetComponentsInChildren<DynamicBone>();
                for (int i = 0; i < DBs.Length; i++)
                {
                    DBs[i].m_Colliders = colliders;
                }
            }

            return accessory;
        }

        /// <summary>
        /// Takes a prefab from the pool by path rather than an instance, and records the path for
        /// OnDisabled. It copies the matching part, and for body0, feet0 and foot0 also copies the
        /// paired body, feet or foot renderer from the same prefab.
        /// </summary>
        public void ChangePart(RendererType part, string modelName)
        {
            GameObject go = ObjectPoolManager.Instance.GetPrefabFromPool(modelName);
            if (go == null)
                return;

            prefabsReferences.Add(modelName);

            _ChangePart(part, go);
            switch (part)
            {
                case RendererType.body0:
                    _ChangePart(RendererType.body, go);
                    break;

                case RendererType.feet0:
                    _ChangePart(RendererType.feet, go);
                    break;

                case RendererType.foot0:
                    _ChangePart(RendererType.foot, go);
                    break;
            }
        }

        /// <summary>
        /// Copies the child of the prefab whose name equals the part's enum name onto this avatar's
        /// renderer of the same name. When the prefab has no such child or no renderer on it, the
        /// avatar's mesh is cleared and the part disappears.
        /// </summary>
        void _ChangePart(RendererType part, GameObject go)
        {
            if (transforms == null)
                return;
            if (this[part] == null)
                return;

            Transform source = go.transform.Find(part.ToString());
            if (source == null)
            {
                //建模師沒處理部位
                this[part].sharedMesh = null;
                return;
            }

            SkinnedMeshRenderer dsm = source.GetComponent<SkinnedMeshRenderer>();
            if (dsm == null)
            {
                //建模師沒處理部位
                this[part].sharedMesh = null;
                return;
            }

            var partType = part.ToString();
            // A prefab whose name contains "00000" supplies only parts whose enum name contains
            // "0", plus hair. For body, the mesh is cleared, while body0 is still copied.
            if (go.name.Contains("00000") && !partType.Contains("0") && part != RendererType.hair)
            {
                this[part].sharedMesh = null;
                return;
            }

            try
            {
                // After copying, bones created for the previous mesh are destroyed unless the new
                // mesh also needed them. Names in both lists were already destroyed and recreated
                // inside CopySkinnedMeshRenderer, so they are not destroyed a second time.
                List<string> add = CopySkinnedMeshRenderer(dsm, this[part], extraBone[part]);
                foreach (var b in extraBone[part])
                {
                    bool hold = false;
                    foreach (var a in add)
                    {
                        if (b == a)
                        {
                            hold = true;
                        }
                    }

                    if (!hold)
                    {
                        transforms[b].gameObject.Destroy();
                        transforms.Remove(b);
                    }
                }

                // The new list is kept for the next swap of this part.
                extraBone[part] = add;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Rebinds dst to src's mesh using this avatar's bones. Each source bone maps by name to an
        /// existing transform under dst's parent; bones missing there, or previously created for
        /// this part, are created fresh with src's local pose. It then copies the mesh, materials,
        /// colliders and DynamicBones, and returns the names of the bones it created.
        /// </summary>
        List<string> CopySkinnedMeshRenderer(SkinnedMeshRenderer src, SkinnedMeshRenderer dst, List<string> extraBone)
        {
            if (src == null)
            {
                throw new ArgumentNullException("src");
            }

            if (dst == null)
            {
                throw new ArgumentNullException("dst");
            }

            Dictionary<string, Transform> localTransforms = new Dictionary<string, Transform>();
            //取得current bone
            foreach (var item in dst.transform.parent.GetComponentsInChildren<Transform>())
            {
                if (!localTransforms.ContainsKey(item.name))
                {
                    localTransforms.Add(item.name, item.transform);
                }
            }

            Dictionary<string, Transform> newTransform = new Dictionary<string, Transform>();
            //取得新bone
            foreach (var item in src.bones)
            {
                if (!newTransform.ContainsKey(item.name))
                {
                    newTransform.Add(item.name, item.transform);
                }
            }

            Dictionary<string, Transform> boneMapping = new Dictionary<string, Transform>();

            List<Transform> extraTransform = new List<Transform>();
            List<string> extraBoneString = new List<string>();
            //建立新bone
            foreach (var item in newTransform)
            {
                bool add = true;
                // For example, if src has "Bip001 Head" and "hair_01" and the avatar has only the
                // head bone, the head maps to the avatar's transform and hair_01 becomes a new
                // GameObject. A bone listed in extraBone is recreated even when it exists, so
                // stale bones from the old mesh are not reused.
                if (localTransforms.ContainsKey(item.Key))
                {
                    foreach (var key in extraBone)
                    {
                        if (key == item.Key)
                        {
                            add = false;
                        }
                    }
                }
                else
                {
                    add = false;
                }

                if (add)
                {
                    boneMapping.Add(item.Key, localTransforms[item.Key]);
                }
                else
                {
                    GameObject go = new GameObject(item.Key);
                    extraTransform.Add(go.transform);
                    boneMapping.Add(item.Key, go.transform);
                    extraBoneString.Add(item.Key);
                    //先移除
                    if (transforms.ContainsKey(item.Key))
                    {
                        // An older transform with the same name is destroyed and replaced in the
                        // map, so names stay unique and point at the new bone.
                        transforms[item.Key].gameObject.Destroy();
                        transforms.Remove(item.Key);
                    }

                    transforms.Add(item.Key, go.transform);
                }
            }

            //設定新bone的親子關係
            foreach (var transform in extraTransform)
            {
                try
                {
                    // A new bone's parent is found through its source parent's name. If that
                    // parent is not itself one of the source bones, the lookup throws, the catch
                    // logs it, and the bone stays where new GameObject put it at the scene root.
                    var name = newTransform[transform.name].parent.name;
                    if (!boneMapping.ContainsKey(name))
                    {
                        Logger.Log(name);
                    }

                    // The parent is set before the local pose so that the position, rotation and
                    // scale are read relative to the mapped parent.
                    transform.parent = boneMapping[name];
                    transform.localPosition = newTransform[transform.name].localPosition;
                    transform.localRotation = newTransform[transform.name].localRotation;
                    transform.localScale = newTransform[transform.name].localScale;
                }
                catch (Exception ex)
                {
                    Logger.Log(ex);
                }
            }

            // The bones array keeps src's order because the mesh's bone weights index into it.
            // Source bones sharing a name resolve to the same transform.
            Transform[] newBones = new Transform[src.bones.Length];

            for (int i = 0; i < newBones.Length; i++)
            {
                newBones[i] = boneMapping[src.bones[i].name];
            }

            dst.bones = newBones;
            dst.sharedMesh = src.sharedMesh;
            dst.materials = src.sharedMaterials;
            dst.material = src.sharedMaterial;
            // Colliders under src's root bone are copied onto avatar transforms of the same names,
            // including bones just created. They are registered by name so later ChangePart calls
            // pick them up. src.rootBone must be set.
            foreach (var collider in src.rootBone.GetComponentsInChildren<DynamicBoneCollider>())
            {
                if (transforms.ContainsKey(collider.name))
                {
                    GameObject go = transforms[collider.name].gameObject;
                    var newCollider = go.GetComponent<DynamicBoneCollider>();
                    if (newCollider == null) newCollider = go.AddComponent<DynamicBoneCollider>();
                    collider.CopyMemberTo(newCollider);
                    if (dynamicBoneColliders.ContainsKey(go.name))
                    {
                        dynamicBoneColliders[go.name] = newCollider;
                    }
                    else
                    {
                        dynamicBoneColliders.Add(go.name, newCollider);
                    }
                }
            }

            //處理剪髮所造成的 dynamic bone 問題
            var selfDBs = src.GetComponents<DynamicBone>();
            var dstDBs = dst.GetComponents<DynamicBone>();
            // The DynamicBones on dst are dropped from the list and destroyed; Object.Destroy
            // completes at the end of the frame. The source's components are then recreated on
            // dst.
            foreach (var db in dstDBs)
            {
                dynamicBones.Remove(db);
                UnityEngine.Object.Destroy(db);
            }

            foreach (var db in selfDBs)
            {
                if (db)
                {
                    var newDB = dst.gameObject.AddComponent<DynamicBone>();
                    if (newDB)
                    {
                        dynamicBones.Add(newDB);
                    }

                    db.CopyMemberTo(newDB);

                    // Copied references still point into the prefab, so each one is re-resolved by
                    // name on this avatar. The colliders and exclusions lists keep only names
                    // found in the transform map.
                    if (db.m_Root && transforms.ContainsKey(db.m_Root.name))
                    {
                        newDB.m_Root = transforms[db.m_Root.name];
                    }

                    if (db.m_Colliders != null)
                    {
                        newDB.m_Colliders = new List<DynamicBoneCollider>();
                        foreach (var collider in db.m_Colliders)
                        {
                            if (collider == null)
                                continue;

                            if (transforms.ContainsKey(collider.name))
                            {
                                // The looked-up transform may have no collider, in which case a
                                // null is added to the list.
                                DynamicBoneCollider v = transforms[collider.name].GetComponent<DynamicBoneCollider>();
                                newDB.m_Colliders.Add(v);
                            }
                        }
                    }

                    if (db.m_Exclusions != null)
                    {
                        newDB.m_Exclusions = new List<Transform>();
                        foreach (var exclude in db.m_Exclusions)
                        {
                            if (exclude == null)
                                continue;

                            if (transforms.ContainsKey(exclude.name))
                            {
                                var transform = transforms[exclude.name];
                                newDB.m_Exclusions.Add(transform);
                            }
                        }
                    }

                    if (db.m_ReferenceObject && transforms.ContainsKey(db.m_ReferenceObject.name))
                    {
                        newDB.m_ReferenceObject = transforms[db.m_ReferenceObject.name];
                    }
                }
            }

            //保留原本的ExtraBone用的，避免mesh一直被remove掉
            return extraBoneString;
        }

        /// <summary>
        /// Skin tone is a lerp between two fixed colours, with the value clamped to 0..1. For
        /// example, 0.5 gives about (0.714, 0.610, 0.533); -1 gives the first colour. Reading
        /// .material gives this renderer its own material copy. Any exception, such as a missing
        /// renderer, is swallowed.
        /// </summary>
        public void ChangeSkinColor(RendererType part, float color)
        {
            try
            {
                Color mincolor = new Color(0.42745098f, 0.32156864f, 0.28235295f, 1f);
                Color maxcolor = new Color(1f, 0.8980392f, 0.78431374f, 1);

                float t = Mathf.Clamp01(color);
                Color lerpcolor = Color.Lerp(mincolor, maxcolor, t);

                this[part].material.SetColor("_Color", lerpcolor);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 改變皺紋 原本_wrinkle
        /// </summary>
        /// <param name="value"></param>
        public void ChangeWrinkle(RendererType part, float value)
        {
            // Returns without effect when the avatar has no renderer for this part.
            if (this[part] == null)
            {
                return;
            }

            this[part].material.SetFloat("_wrinkleNormal", value);
        }
        
        /// <summary>
        /// 更換疤痕
        /// </summary>
        /// <param name="scarParams"></param>
        /// <param name="value"></param>
        public void ChangeScar(RendererType part, List<Scar> scarParams, float value, string lips, string makeUp)
        {
            // scarParams must be non-null. Scar i writes slot "_scar"+i plus its offset, rotation
            // and scale; lips and makeup then write _scar3 and _scar4. With four or more scars,
            // those two slots end up holding the lips and makeup textures.
            if (this[part] == null)
            {
                return;
            }

            Material material = this[part].material;
            for (int i = 0; i < scarParams.Count; i++)
            {
                Scar scar = scarParams[i];
                string name = "_scar" + i;
                ChangeTexture(material, scar.TextureName, name);
                material.SetTextureOffset(name,
                    new Vector4(scar.Offset.x, scar.Offset.y, 0, 0));
                material.SetFloat("_scarRotation" + i, scar.Rotation);
                material.SetTextureScale(name,
                    new Vector4(scar.Scale.x, scar.Scale.y, 0, 0));
            }

            ChangeTexture(material, lips, "_scar3");
            ChangeTexture(material, makeUp, "_scar4");
        }

        /// <summary>
        /// The folder is the text before the first underscore, so "s1_a" loads
        /// "Character/ma_Materials/Textures/s1/s1_a.png". A non-empty name must contain an
        /// underscore. An empty name leaves the texture null, which clears the slot.
        /// </summary>
        public void ChangeTexture(Material material, string texName, string name)
        {
            Texture2D ScarTexture = null;
            if (!string.IsNullOrEmpty(texName) && material != null)
            {
                //載入
                string folder = string.Empty;
                var idx = texName.IndexOf("_");
                folder = texName.Substring(0, idx);
                string path = string.Format("Character/ma_Materials/Textures/{0}/{1}.png", folder, texName);
                // Load failures are logged and leave the texture null, so the slot is still
                // cleared below.
                try
                {
                    ScarTexture = Game.Resource.Load<Texture2D>(path);
                    if (ScarTexture == null)
                    {
                        Logger.Log("Can't find ScarTexture:" + texName);
                    }
                }
                catch (Exception e)
                {
                    Logger.Log(e);
                }
            }

            material.SetTexture(name, ScarTexture);
        }

        /// <summary>
        /// Each call with a non-empty list attaches one more beard object under ha_Head_F. All of
        /// its children are hidden, and then each named child is shown.
        /// </summary>
        public void ChangeBeard(List<string> beards)
        {
            if (beards != null && beards.Count > 0)
            {
                var beard = ObjectPoolManager.Instance.GetObjectFromPool("Character/ma00000/Prefab/ma00000_beard.prefab");
                if (beard == null)
                {
                    return;
                }

                gameObjectReferences.Add(beard);
                beard.transform.parent = this[AttachPointType.ha_Head_F].transform;
                beard.transform.localPosition = Vector3.zero;
                beard.transform.localRotation = Quaternion.identity;
                for (int i = 0; i < beard.transform.childCount; i++)
                {
                    beard.transform.GetChild(i).gameObject.SetActive(false);
                }

                foreach (var s in beards)
                {
                    _ChangeBeard(beard, s);
                }
            }
        }

        /// <summary>
        /// beardName must name a direct child of the beard object.
        /// </summary>
        public void _ChangeBeard(GameObject beard, string beardName)
        {
            var go = beard.transform.Find(beardName);
            go.gameObject.SetActive(true);
        }

        /// <summary>
        /// 更換顏色
        /// </summary>
        /// <param name="partColor"></param>
        public void ChangePartColor(RendererType part, PartColor partColor)
        {
            if (this[part] == null)
            {
                return;
            }

            Color[] colors = new[] {partColor.Color1, partColor.Color2, partColor.Color3};
            Material material = this[part].material;

            for (int i = 0; i < colors.Length; ++i)
            {
                material.SetColor("_color" + (i + 1), colors[i]);
            }

            //讲opacity用_opacity保存
            material.SetFloat("_opacity", partColor.Opacity);
        }

        /// <summary>
        /// 更換顏色
        /// </summary>
        /// <param name="color"></param>
        public void ChangeHairColor(Color color)
        {
            // The hair tint is also applied to every renderer under the first child of ha_Head_F.
            // When the beard sits at index 0, the beard gets the same tint. ha_Head_F must exist
            // once hair exists.
            if (this[RendererType.hair] == null)
                return;

            this[RendererType.hair].material.SetColor("_HairTint", color);

            if (this[AttachPointType.ha_Head_F].transform.childCount <= 0)
                return;
            SkinnedMeshRenderer[] renderers =
                this[AttachPointType.ha_Head_F].transform.GetChild(0).GetComponentsInChildren<SkinnedMeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].material.SetColor("_HairTint", color);
            }
        }

        /// <summary>
        /// Returns without effect when the avatar has no renderer for this part.
        /// </summary>
        public void ChangeObesity(RendererType part, float value)
        {
            if (this[part] == null)
            {
                return;
            }

            this[part].material.SetFloat("_obesityNormal", value);
        }

        /// <summary>
        /// Assigning through this property goes through CheckCharacter, which manages the event
        /// subscriptions.
        /// </summary>
        ICharacter characterData
        {
            get => _characterData;
            set => CheckCharacter(value);
        }

        ICharacter _characterData;

        /// <summary>
        /// Acts only when the hash differs from the last one stored. It unsubscribes the old data,
        /// stores the new, then subscribes to equipment and property changes. Passing null gives a
        /// nullable result that differs from any int, so clearing always runs RemoveCharacterData.
        /// </summary>
        void CheckCharacter(ICharacter data)
        {
            if (data?.GetHashCode() != _lastHash)
            {
                RemoveListener();
                _characterData = data;

                if (data != null)
                {
                    _lastHash = data.GetHashCode();
                    _characterData.Equip.ValueChanged += ChangeEquipment;
                    _characterData.PropertyChanged += _characterData_PropertyChanged;
                }
                else
                {
                    RemoveCharacterData();
                }
            }
        }

        void RemoveListener()
        {
            if (_characterData != null)
            {
                _characterData.Equip.ValueChanged -= ChangeEquipment;
                _characterData.PropertyChanged -= _characterData_PropertyChanged;
            }
        }


        /// <summary>
        /// Only TakeWeaponMode changes react here: both weapons are rebuilt, because grip placement
        /// depends on the mode, and the layer is applied again.
        /// </summary>
        void _characterData_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TakeWeaponMode":
                    ChangeBothWeapon();
                    SetLayer();
                    break;
            }
        }

        /// <summary>
        /// 設定角色的服裝裝備等資訊
        /// 可以指定layer數值，避免layer錯亂
        /// </summary>
        /// <param name="data">角色資料</param>
        /// <param name="avatarLayer">角色layer數值，預設int.MinValue</param>
        public void SetCharacterData(ICharacter data, int avatarLayer = int.MinValue)
        {
            characterData = data;

            layer = avatarLayer;

            if (characterData.Equip != null)
            {
                foreach (var kvp in characterData.Equip)
                {
                    ChangeEquipment(kvp.Key, null, kvp.Value);
                }
            }
        }

        /// <summary>
        /// Removes the weapons tracked in equipments, then resets the hash so a later
        /// SetCharacterData subscribes again, even to the same object.
        /// </summary>
        public void RemoveCharacterData()
        {
            RemoveListener();
            if (equipments.Count > 0)
            {
                var list = new List<EquipType>(equipments.Keys);
                foreach (var item in list)
                {
                    RemoveWeapon(item);
                }

                equipments.Clear();
            }

            _lastHash = int.MinValue;
            _characterData = null;
        }

        /// <summary>
        /// Both slots are cleared first, so each attach point is empty before either weapon is
        /// re-added. When isNew is set, the changed slot uses the incoming equip and the other slot
        /// uses the stored data, since the event may fire before the data reflects the change.
        /// </summary>
        void ChangeBothWeapon(bool isNew = false,
            EquipType type = EquipType.MajorWeapon,
            InventoryEx equip = null)
        {
            RemoveWeapon(EquipType.MajorWeapon);
            RemoveWeapon(EquipType.MinorWeapon);

            if (type == EquipType.MajorWeapon && isNew)
            {
                ChangeWeapon(EquipType.MajorWeapon, equip);
                ChangeWeapon(EquipType.MinorWeapon,
                    _characterData.Equip[EquipType.MinorWeapon]);
            }
            else if (type == EquipType.MinorWeapon && isNew)
            {
                ChangeWeapon(EquipType.MajorWeapon,
                    _characterData.Equip[EquipType.MajorWeapon]);
                ChangeWeapon(EquipType.MinorWeapon, equip);
            }
            else
            {
                ChangeWeapon(EquipType.MinorWeapon,
                    _characterData.Equip[EquipType.MinorWeapon]);
                ChangeWeapon(EquipType.MajorWeapon,
                    _characterData.Equip[EquipType.MajorWeapon]);
            }

            // A bow in either slot keeps or adds the quiver; otherwise the quiver is removed.
            if (Weapon.GetEquipItemType(_characterData.Equip[EquipType.MajorWeapon]) == InventoryType.Bow_Weapon ||
                Weapon.GetEquipItemType(_characterData.Equip[EquipType.MinorWeapon]) == InventoryType.Bow_Weapon)
            {
                EquipQuiver();
            }
            else
            {
                RemoveQuiver();
            }
        }

        void RemoveQuiver()
        {
            if (quiver != null)
            {
                ObjectPoolManager.Instance.ReturnObjectToPool(quiver, false);
                gameObjectReferences.Remove(quiver);
                quiver = null;
            }
        }

        void EquipQuiver()
        {
            // Only one quiver is attached at a time.
            if (quiver != null)
                return;

            string accessoryModel = string.Format("Character/All_Accessories/Prefab/{0}.prefab", GameConfig.DefaultQuiver);

            try
            {
                // Attached at ha_Pelvis_B through ChangePart, so its dynamic bones get the pelvis,
                // spine, thigh and calf colliders.
                GameObject equipment = ChangePart(AttachPointType.ha_Pelvis_B, accessoryModel);
                if (equipment != null)
                {
                    quiver = equipment;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("增加箭袋時發生錯誤" + ex);
            }
        }

        /// <summary>
        /// Returns both the weapon and any detached hand body for the slot, and removes each from
        /// the reference list.
        /// </summary>
        void RemoveWeapon(EquipType type)
        {
            if (equipments.Count > 0 && equipments.ContainsKey(type))
            {
                GameObject go = equipments[type];
                equipments.Remove(type);
                ObjectPoolManager.Instance.ReturnObjectToPool(go, true);
                gameObjectReferences.Remove(go);
            }

            if (weaponBodies.Count > 0 && weaponBodies.ContainsKey(type))
            {
                GameObject go = weaponBodies[type];
                weaponBodies.Remove(type);
                ObjectPoolManager.Instance.ReturnObjectToPool(go, true);
                gameObjectReferences.Remove(go);
            }
        }

        /// <summary>
        /// Weapons are simply removed. For the player, removing Cloth while Fashion remains does
        /// nothing. Otherwise Cloth falls back to underwear, and removing Fashion falls back to the
        /// Cloth appearance if one is equipped, or to underwear.
        /// </summary>
        void RemoveEquipment(EquipType type)
        {
            if (type == EquipType.MajorWeapon || type == EquipType.MinorWeapon)
            {
                RemoveWeapon(type);
                return;
            }

            if (_characterData.Id == GameConfig.PlayerTag && type == EquipType.Cloth)
            {
                if (_characterData.Equip[EquipType.Fashion] != null)
                    return;
                var appearanceID = _characterData.AppearanceID;
                if (!string.IsNullOrEmpty(appearanceID))
                {
                    var ai = Game.Data.Get<AppearanceItem>(appearanceID);
                    // The swap runs inside the RemoveAttach coroutine, so weapons and attachments
                    // are cleared over two frame ends first.
                    Game.Updater.StartCoroutine(RemoveAttach(() => { ChangeUnderwear(ai); }));
                }
            }
            else if (_characterData.Id == GameConfig.PlayerTag && type == EquipType.Fashion)
            {
                //脫時裝
                var equip = _characterData.Equip[EquipType.Cloth];
                EquipInventoryItem weaponData;
                if (equip != null && equip.Item != null)
                {
                    weaponData = equip.Item as EquipInventoryItem;
                    var modelName = weaponData.ModelName;
                    if (string.IsNullOrEmpty(modelName))
                    {
                        Logger.LogError("無法取得外觀編號，是空值或錯誤：" + weaponData.Id);
                        return;
                    }

                    var ai = Game.Data.Get<AppearanceItem>(modelName);
                    if (ai == null)
                    {
                        Logger.LogError($"無法取得外觀編號{modelName}，：" + weaponData.Id);
                        return;
                    }

                    Game.Updater.StartCoroutine(RemoveAttach(() => { ChangeFashion(ai); }));
                }
                else
                {
                    var appearanceID = _characterData.AppearanceID;
                    if (!string.IsNullOrEmpty(appearanceID))
                    {
                        var ai = Game.Data.Get<AppearanceItem>(appearanceID);
                        Game.Updater.StartCoroutine(RemoveAttach(() => { ChangeUnderwear(ai); }));
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the underwear model by ModelName prefix, with the human model path for that name
        /// as the fallback for other prefixes, for a missing resource, and for parts the underwear
        /// prefab lacks.
        /// </summary>
        async void ChangeUnderwear(AppearanceItem appearanceItem)
        {
            string modelPath = GameConfig.DefaultBaseModelPath;
            string backupModelPath = string.Format(GameConfig.HumanModelPathFormat, appearanceItem?.ModelName);
            if (appearanceItem != null && !string.IsNullOrEmpty(appearanceItem.ModelName))
            {
                if (appearanceItem.ModelName.StartsWith("ma"))
                {
                    modelPath = GameConfig.ManUnderWear;
                }
                else if (appearanceItem.ModelName.StartsWith("wa"))
                {
                    modelPath = GameConfig.WomanUnderWear;
                }
                else if (appearanceItem.ModelName.StartsWith("ka"))
                {
                    modelPath = GameConfig.KidUnderWear;
                }
                else
                {
                    modelPath = backupModelPath;
                }
            }

            if (!Game.Resource.CheckHasResource(modelPath))
            {
                //素體沒有使用原本的
                Logger.LogError($"找不到內衣模型 ({modelPath})，先用素體代替");
                modelPath = backupModelPath;
            }

            // Each call runs synchronously up to its first await, and this overload awaits only in
            // its fallback path, so the three swaps apply in call order.
            var body = ChangePartAsync(RendererType.body0, modelPath, backupModelPath);
            var feet = ChangePartAsync(RendererType.feet0, modelPath, backupModelPath);
            var foot = ChangePartAsync(RendererType.foot0, modelPath, backupModelPath);
            await body;
            await feet;
            await foot;
            var skinColor = appearanceItem.SkinColor;
            // Every renderer type is tinted; ChangeSkinColor swallows the failure for types the
            // avatar lacks.
            foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
            {
                ChangeSkinColor(type, skinColor);
            }

            ChangeBothWeapon();
            SetLayer();
        }

        /// <summary>
        /// Weapon slots are handled for any character. Cloth and Fashion change appearance only
        /// when Id equals GameConfig.PlayerTag, and Cloth is ignored while Fashion is equipped. The
        /// SetLayer at the end runs before the deferred coroutine swap, which applies the layer
        /// again when it finishes.
        /// </summary>
        void ChangeEquipment(EquipType type, InventoryEx equip)
        {
            //武器
            if (type == EquipType.MajorWeapon || type == EquipType.MinorWeapon)
            {
                ChangeBothWeapon(true, type, equip);
            }
            //只有player有能力改變自己的容貌
            else if (_characterData.Id == GameConfig.PlayerTag && type == EquipType.Cloth)
            {
                if (equip == null)
                {
                    //卸裝備
                    RemoveEquipment(type);
                    return;
                }

                var item = equip.Item;
                if (item == null)
                {
                    Logger.LogError("找不到要更換的護甲Item");
                    return;
                }

                if (!(item is EquipInventoryItem))
                {
                    Logger.LogError("物品" + item.Id + "不是裝備");
                    return;
                }

                if (_characterData.Equip[EquipType.Fashion] != null)
                    return;

                var eq = item as EquipInventoryItem;
                var modelName = eq.ModelName;
                if (string.IsNullOrEmpty(modelName))
                {
                    Logger.LogError("護甲" + eq.Id + "沒有填外觀編號");
                    return;
                }

                var ai = Game.Data.Get<AppearanceItem>(modelName);
                if (ai == null)
                {
                    Logger.LogError("護甲" + eq.Id + "的外觀編號錯誤：" + modelName);
                    return;
                }

                Game.Updater.StartCoroutine(RemoveAttach(() => { ChangeFashion(ai); }));
            }
            else if (_characterData.Id == GameConfig.PlayerTag && type == EquipType.Fashion)
            {
                if (equip == null)
                {
                    //卸裝備
                    RemoveEquipment(type);
                    return;
                }

                var item = equip.Item;
                if (item == null)
                {
                    Logger.LogError("更換時裝，該物品沒有Item");
                    return;
                }

                if (!(item is EquipInventoryItem))
                {
                    Logger.LogError("更換時裝，該物品不是裝備");
                    return;
                }

                var eq = item as EquipInventoryItem;

                var modelName = eq.ModelName;
                if (string.IsNullOrEmpty(modelName))
                {
                    Logger.LogError("更換時裝，沒有外觀編號");
                    return;
                }

                var ai = Game.Data.Get<AppearanceItem>(modelName);
                if (ai == null)
                {
                    Logger.LogError("更換時裝，錯誤的外觀編號: " + modelName);
                    return;
                }

                Game.Updater.StartCoroutine(RemoveAttach(() => { ChangeFashion(ai); }));
            }

            SetLayer();
        }

        /// <summary>
        /// Matches the equipment event signature of type, old value and new value; only the new
        /// value is used.
        /// </summary>
        void ChangeEquipment(EquipType type, InventoryEx lastInvEx, InventoryEx equip)
        {
            ChangeEquipment(type, equip);
        }

        void SetLayer()
        {
            // The default int.MinValue, or any negative layer, leaves layers untouched.
            if (layer >= 0)
            {
                // Relabels the whole hierarchy under the parent of whichever entry FirstOrDefault
                // yields. As with GetComponentsInChildren, inactive children are skipped.
                var pair = transforms.FirstOrDefault();
                var children =
                    pair.Value.parent.gameObject.GetComponentsInChildren<Transform>();
                foreach (var item in children)
                {
                    item.gameObject.layer = layer;
                }
            }
        }

        /// <summary>
        /// Expects attachments to be cleared already, as RemoveAttach does. It swaps body, feet and
        /// foot to the fashion's models, attaches its wearing items, and recolours them. Skin
        /// colour comes from the character's own AppearanceID rather than from the fashion. Weapons
        /// are rebuilt before the accessory tasks are awaited, and the layer is set last.
        /// </summary>
        async void ChangeFashion(AppearanceItem appearanceItem)
        {
            string body = Fenratro.Utility.Extensions.Random(appearanceItem.Body);
            body = string.Format(GameConfig.HumanModelPathFormat, body);
            string feet = Fenratro.Utility.Extensions.Random(appearanceItem.Feet);
            feet = string.Format(GameConfig.HumanModelPathFormat, feet);
            string foot = Fenratro.Utility.Extensions.Random(appearanceItem.Foot);
            foot = string.Format(GameConfig.HumanModelPathFormat, foot);

            var bodyPartF = ChangePartAsync(RendererType.body0, body);
            var feetPartF = ChangePartAsync(RendererType.feet0, feet);
            var footPartF = ChangePartAsync(RendererType.foot0, foot);

            await bodyPartF;
            await feetPartF;
            await footPartF;
            List<Task> list = new List<Task>();
            var wear = appearanceItem.Wearing.Random();
            if (wear != null)
            {
                foreach (var item in wear.WearParams)
                {
                    if (item.Value == string.Empty)
                        continue;

                    if (item.Key == AttachPointType.ha_Hand_L || item.Key == AttachPointType.ha_Hand_R)
                    {
                        list.Add(ChangePartAsync(item.Key, string.Format("Character/All_Weapon/Prefab/{0}.prefab", item.Value)));
                    }
                    else
                    {
                        list.Add(ChangePartAsync(item.Key, string.Format("Character/All_Accessories/Prefab/{0}.prefab", item.Value)));
                    }
                }
            }

            var bodyColor = appearanceItem.BodyColor;
            var feetColor = appearanceItem.FeetColor;
            var footColor = appearanceItem.FootColor;
            if (appearanceItem.Colors != null && appearanceItem.Colors.Count > 0)
            {
                var config = appearanceItem.Colors.Random();
                bodyColor = config.BodyColor;
                feetColor = config.FeetColor;
                footColor = config.FootColor;
            }

            ChangePartColor(RendererType.body, bodyColor);
            ChangePartColor(RendererType.feet, feetColor);
            ChangePartColor(RendererType.foot, footColor);

            var modelName = _characterData.AppearanceID;
            if (!string.IsNullOrEmpty(modelName))
            {
                var skinColor = Game.Data.Get<AppearanceItem>(modelName).SkinColor;
                foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
                {
                    ChangeSkinColor(type, skinColor);
                }
            }

            ChangeBothWeapon();
            foreach (var item in list)
            {
                await item;
            }
            SetLayer();
        }

        /// <summary>
        /// Clears the slot, then resolves the prefab folder by model name: names starting with "ac"
        /// load from All_Accessories and others from All_Weapon. The attach point comes from
        /// Weapon.GetAttachPoint for the slot and model name.
        /// </summary>
        void ChangeWeapon(EquipType type, InventoryEx equip)
        {
            RemoveWeapon(type);
            if (equip == null)
                return;

            var invItem = equip.Item;
            if (invItem == null)
                return;

            if (!(invItem is EquipInventoryItem))
            {
                return;
            }

            EquipInventoryItem item = invItem as EquipInventoryItem;
            string modelName = item.ModelName;

            if (string.IsNullOrEmpty(modelName))
            {
                return;
            }

            string accessoryModel = string.Empty;
            if (modelName.StartsWith("ac"))
            {
                accessoryModel = string.Format("Character/All_Accessories/Prefab/{0}.prefab", modelName);
            }
            else
            {
                accessoryModel = string.Format("Character/All_Weapon/Prefab/{0}.prefab", modelName);
            }

            AttachPointType attachPoint = Weapon.GetAttachPoint(type, modelName);

            try
            {
                GameObject equipment = ChangePart(attachPoint, accessoryModel);
                if (equipment != null)
                {
                    equipments.Add(type, equipment);
                }

                // Grip handling applies in BothHands mode, and in OneHand mode only for the major
                // slot.
                if (_characterData.TakeWeaponMode == TakeWeaponMode.BothHands
                    || (_characterData.TakeWeaponMode == TakeWeaponMode.OneHand && type == EquipType.MajorWeapon))
                {
                    //找武器Body
                    bool hasBody = false;
                    GameObject body = null;
                    // hasBody records whether any descendant name starts with "wpu". body records
                    // the last descendant whose name starts with "ha_Hand".
                    Transform[] ts = equipment.GetComponentsInChildren<Transform>();
                    foreach (var item2 in ts)
                    {
                        if (item2.name.StartsWith("wpu"))
                        {
                            hasBody = true;
                        }

                        if (item2.name.StartsWith("ha_Hand"))
                        {
                            body = item2.gameObject;
                        }
                    }

                    // The attach point for the item's type can differ from the one used to attach
                    // the model. When it does, either the hand body alone or the whole weapon is
                    // moved there with a zero local pose.
                    var itemType = Weapon.GetAttachPoint(type, item.Type);
                    if (body != null && hasBody)
                    {
                        // The detached hand body is tracked separately because moving it takes it
                        // out from under the weapon, so returning the weapon alone would leave it
                        // behind.
                        weaponBodies.Add(type, body);
                        if (itemType != attachPoint)
                        {
                            body.transform.SetParent(this[itemType].transform);
                            body.transform.localPosition = Vector3.zero;
                            body.transform.localRotation = Quaternion.identity;
                        }
                    }
                    else
                    {
                        if (itemType != attachPoint)
                        {
                            equipment.transform.SetParent(this[itemType].transform);
                            equipment.transform.localPosition = Vector3.zero;
                            equipment.transform.localRotation = Quaternion.identity;
                        }

                        if (body != null)
                        {
                            //兩手拿的武器(例如大刀)
                            body.transform.localPosition = Vector3.zero;
                            body.transform.localRotation = Quaternion.identity;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("Error! Load 模型 Prefab : " + ex);
            }
        }

        /// <summary>
        /// Clears both weapons, waits for the end of the frame, clears every attach point through
        /// ChangePart (keeping any beard), waits again, and then runs the follow-up.
        /// </summary>
        IEnumerator RemoveAttach(Action action)
        {
            RemoveWeapon(EquipType.MajorWeapon);
            RemoveWeapon(EquipType.MinorWeapon);
            yield return new WaitForEndOfFrame();
            foreach (AttachPointType type in Enum.GetValues(typeof(AttachPointType)))
            {
                ChangePart(type);
            }

            yield return new WaitForEndOfFrame();
            action?.Invoke();
        }

        /// <summary>
        /// Re-dresses the avatar from a full appearance once attachments are cleared. Weapons and
        /// layer are restored only when character data is set. onCompleted runs after ApplyAsync
        /// finishes, including when the appearance's prefix is rejected.
        /// </summary>
        public void ChangeFashion(AppearanceItem appearance, Action onCompleted)
        {
            Game.Updater.StartCoroutine(RemoveAttach(() =>
            {
                ApplyAsync(appearance, () =>
                    {
                        if (characterData != null)
                        {
                            ChangeBothWeapon();
                            SetLayer();
                        }

                        onCompleted?.Invoke();
                    }
                );
            }));
        }

        /// <summary>
        /// The async counterpart of Apply. Parts are requested without checking for empty names,
        /// beard and wearing items are awaited in order, scar textures load asynchronously, and
        /// morph "f_02_b" feeds the scar value. OnSuccess runs even when the model prefix is
        /// rejected.
        /// </summary>
        public async void ApplyAsync(AppearanceItem appearance, Action OnSuccess)
        {
            if (appearance == null)
                return;
            var modelName = appearance.ModelName;
            if (modelName.StartsWith("ma") || modelName.StartsWith("wa") || modelName.StartsWith("ka"))
            {
                var hair = appearance.Hair.Random();
                var body = appearance.Body.Random();
                var feet = appearance.Feet.Random();
                var foot = appearance.Foot.Random();
                var headPart = ChangePartAsync(RendererType.head0,
                    string.Format("Character/{0}/Prefab/{1}.prefab", appearance.Head, appearance.Head));
                var hairPart = ChangePartAsync(RendererType.hair, string.Format("Character/{0}/Prefab/{1}.prefab", hair, hair));
                var bodyPart = ChangePartAsync(RendererType.body0, string.Format("Character/{0}/Prefab/{1}.prefab", body, body));
                var feetPart = ChangePartAsync(RendererType.feet0, string.Format("Character/{0}/Prefab/{1}.prefab", feet, feet));
                var footPart = ChangePartAsync(RendererType.foot0, string.Format("Character/{0}/Prefab/{1}.prefab", foot, foot));
                await headPart;
                await hairPart;
                await bodyPart;
                await feetPart;
                await footPart;
                var wear = appearance.Wearing.Random();
                if (wear != null)
                {
                    await ChangeBeardAsync(wear.Beard);
                    await ChangeWearingAsync(wear);
                }

                var color = appearance.HairColor;
                var bodyColor = appearance.BodyColor;
                var feetColor = appearance.FeetColor;
                var footColor = appearance.FootColor;
                var skinColor = appearance.SkinColor;
                if (appearance.Colors != null && appearance.Colors.Count > 0)
                {
                    var config = appearance.Colors.Random();
                    color = config.HairColor;
                    bodyColor = config.BodyColor;
                    feetColor = config.FeetColor;
                    footColor = config.FootColor;
                    skinColor = config.SkinColor;
                }

                ChangeHairColor(color);
                ChangePartColor(RendererType.body, bodyColor);
                ChangePartColor(RendererType.feet, feetColor);
                ChangePartColor(RendererType.foot, footColor);

                var config1 = appearance.Morph.Random();
                Dictionary<string, float> morphParams = new Dictionary<string, float>();
                if (config1 != null)
                {
                    var parsed = config1.MorphCodeDes.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < parsed.Length; i += 2)
                    {
                        morphParams.Add(parsed[i], float.Parse(parsed[i + 1], CultureInfo.InvariantCulture));
                    }

                    ApplyMorph(morphParams);
                }

                foreach (RendererType type in Enum.GetValues(typeof(RendererType)))
                {
                    if (!type.ToString().Contains("0"))
                        continue;
                    ChangeSkinColor(type, skinColor);
                    float f_02_btype = 0f;
                    // For example, a morph code "f_02_b,30" passes 30 to ChangeScarAsync for every
                    // "0" part; without that name the value is 0.
                    if (morphParams.Count > 0 && morphParams.ContainsKey("f_02_b"))
                    {
                        f_02_btype = morphParams["f_02_b"];
                    }

                    var changscar = ChangeScarAsync(type, appearance.ScaeParams, f_02_btype, appearance.Lips,
                        appearance.MakeUp);
                    ChangeWrinkle(type, appearance.Wrinkle);
                    ChangeObesity(type, appearance.Obesity);

                    // Each part's scar textures finish loading before the next renderer type is
                    // processed.
                    await changscar;
                }
            }

            OnSuccess?.Invoke();
        }

        /// <summary>
        /// Each non-empty slot is cleared, with the clear awaited, before its new accessory is
        /// requested. The attach tasks are then awaited in the order they started.
        /// </summary>
        async Task ChangeWearingAsync(WearItem wear)
        {
            List<Task<GameObject>> tasks = new List<Task<GameObject>>();
            foreach (var item in wear.WearParams)
            {
                if (item.Value == string.Empty)
                    continue;
                await ChangePartAsync(item.Key, string.Empty);

                if (item.Key == AttachPointType.ha_Hand_L || item.Key == AttachPointType.ha_Hand_R)
                {
                    tasks.Add(ChangePartAsync(item.Key, string.Format("Character/All_Weapon/Prefab/{0}.prefab", item.Value)));
                }
                else
                {
                    tasks.Add(ChangePartAsync(item.Key, string.Format("Character/All_Accessories/Prefab/{0}.prefab", item.Value)));
                }
            }

            foreach (var t in tasks)
            {
                await t;
            }
        }

        /// <summary>
        /// Contains no await, so it completes synchronously. Unlike ChangePart, clearing removes
        /// only one child, and attaching sets neither layer nor dynamic-bone colliders.
        /// </summary>
        public async Task<GameObject> ChangePartAsync(AttachPointType part, string accessoryName = "")
        {
            if (accessoryName == string.Empty)
            {
                if (this[part] == null)
                {
                    Logger.Log("沒有部位:" + part.ToString());
                    return null;
                }

                if (this[part].transform.childCount <= 0)
                {
                    return null;
                }

                int index = 0;
                // When a beard is the first child of ha_Head_F, the second child is removed
                // instead. If the beard is the only child, nothing is removed.
                if (part == AttachPointType.ha_Head_F && this[part].transform.GetChild(0).name.Contains("beard"))
                {
                    index = 1;
                    if (this[part].transform.childCount <= 1)
                    {
                        return null;
                    }
                }

                var child = this[part].transform.GetChild(index);
                if (child != null)
                {
                    ObjectPoolManager.Instance.ReturnObjectToPool(child.gameObject);
                    gameObjectReferences.Remove(child.gameObject);
                    if (child.gameObject == quiver)
                    {
                        quiver = null;
                    }
                }

                return null;
            }

            var accessory = ObjectPoolManager.Instance.GetObjectFromPool(accessoryName);
            if (accessory == null)
            {
                return null;
            }

            gameObjectReferences.Add(accessory);
            var localScale = accessory.transform.localScale;
            if (this[part] == null)
            {
                Logger.LogError("Part of " + part + " not found !!");
                gameObjectReferences.Remove(accessory);
                ObjectPoolManager.Instance.ReturnObjectToPool(accessory);
                return null;
            }
            accessory.transform.parent = this[part].transform;
            accessory.transform.localPosition = Vector3.zero;
            accessory.transform.localRotation = Quaternion.identity;
            accessory.transform.localScale = localScale;

            return accessory;
        }

        /// <summary>
        /// Like ChangePart for renderer types, but with a fallback. If the prefab has neither the
        /// paired renderer nor the "0" part, the bodyPath prefab is loaded instead. The recursive
        /// call passes an empty fallback, so it goes at most one level deep. Both paths are
        /// recorded for OnDisabled.
        /// </summary>
        public async Task ChangePartAsync(RendererType part, string partPath, string bodyPath = "")
        {
            GameObject go = ObjectPoolManager.Instance.GetPrefabFromPool(partPath);
            if (go == null)
            {
                return;
            }

            prefabsReferences.Add(partPath);

            switch (part)
            {
                case RendererType.body0:
                    if (!string.IsNullOrEmpty(bodyPath) &&
                        go.transform.Find(RendererType.body.ToString()) == null &&
                        go.transform.Find(part.ToString()) == null)
                    {
                        await ChangePartAsync(part, bodyPath, "");
                        return;
                    }

                    _ChangePart(part, go);
                    _ChangePart(RendererType.body, go);
                    break;

                case RendererType.feet0:
                    if (!string.IsNullOrEmpty(bodyPath) &&
                        go.transform.Find(RendererType.feet.ToString()) == null &&
                        go.transform.Find(part.ToString()) == null)
                    {
                        await ChangePartAsync(part, bodyPath, "");
                        return;
                    }

                    _ChangePart(part, go);
                    _ChangePart(RendererType.feet, go);

                    break;

                case RendererType.foot0:
                    if (!string.IsNullOrEmpty(bodyPath) &&
                        go.transform.Find(RendererType.foot.ToString()) == null &&
                        go.transform.Find(part.ToString()) == null)
                    {
                        await ChangePartAsync(part, bodyPath, "");
                        return;
                    }

                    _ChangePart(part, go);
                    _ChangePart(RendererType.foot, go);

                    break;

                default:
                    {
                        _ChangePart(part, go);
                    }
                    break;
            }
        }

        /// <summary>
        /// Same path rule as ChangeTexture, with the load awaited. A null request or a failed load
        /// leaves the texture null, which clears the slot.
        /// </summary>
        public async Task ChangeTextureAsync(Material material, string texName, string name)
        {
            Texture2D ScarTexture = null;

            if (!string.IsNullOrEmpty(texName) && material != null)
            {
                string folder = string.Empty;
                var idx = texName.IndexOf("_");
                folder = texName.Substring(0, idx);
                string path = string.Format("Character/ma_Materials/Textures/{0}/{1}.png", folder, texName);
                var request = Game.Resource.LoadAsync<Texture2D>(path);
                if (request != null)
                {
                    await request;
                    ScarTexture = request.Result;
                }

                if (ScarTexture == null)
                {
                    Logger.Log("Can't find ScarTexture:" + texName);
                }
            }

            material.SetTexture(name, ScarTexture);
        }

        /// <summary>
        /// Same steps as ChangeBeard, with no awaited work inside.
        /// </summary>
        public async Task ChangeBeardAsync(List<string> beards)
        {
            if (beards == null || beards.Count == 0)
            {
                return;
            }

            var beard = ObjectPoolManager.Instance.GetObjectFromPool("Character/ma00000/Prefab/ma00000_beard.prefab");
            if (beard == null)
            {
                return;
            }

            gameObjectReferences.Add(beard);
            beard.transform.parent = this[AttachPointType.ha_Head_F].transform;
            beard.transform.localPosition = Vector3.zero;
            beard.transform.localRotation = Quaternion.identity;
            for (int i = 0; i < beard.transform.childCount; i++)
            {
                beard.transform.GetChild(i).gameObject.SetActive(false);
            }

            foreach (var s in beards)
            {
                _ChangeBeard(beard, s);
            }
        }

        /// <summary>
        /// 更換疤痕
        /// </summary>
        /// <param name="scarParams"></param>
        /// <param name="value"></param>
        public async Task ChangeScarAsync(RendererType part, List<Scar> scarParams, float value, string lips,
            string makeUp)
        {
            if (this[part] == null)
            {
                return;
            }

            Material material = this[part].material;
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < scarParams.Count; i++)
            {
                Scar scar = scarParams[i];
                string name = "_scar" + i;
                tasks.Add(ChangeTextureAsync(material, scar.TextureName, name));
            }

            var task1 = ChangeTextureAsync(material, lips, "_scar3");
            var task2 = ChangeTextureAsync(material, makeUp, "_scar4");
            await Task.WhenAll(tasks);
            for (int i = 0; i < scarParams.Count; i++)
            {
                Scar scar = scarParams[i];
                string name = "_scar" + i;
                material.SetTextureOffset(name,
                    new Vector4(scar.Offset.x, scar.Offset.y, 0, 0));
                material.SetFloat("_scarRotation" + i, scar.Rotation);
                material.SetTextureScale(name,
                    new Vector4(scar.Scale.x, scar.Scale.y, 0, 0));
            }

            await task1;
            await task2;
        }
    }
}
