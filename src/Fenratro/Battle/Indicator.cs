/*
 * Extension helpers size Unity projectors, push a battle unit's properties into a MoonSharp script
 * and compute weapon-skill gaps between two units. The indicator classes show where a skill will
 * land. Each one owns a projector GameObject and a material, and Setup must run before Update or
 * GetAvaliablePoint because both read the attacker and skill it stores. Setup scales the projector
 * to the skill range and sets the shader parameters. After that, Update is given the current aim
 * point by reference: some subclasses only move or rotate the projector, while others rewrite the
 * point to a valid target. Show and Hide toggle the projector and, for destination indicators, a
 * marker object as well.
 */
using UnityEngine;
using UnityEngine.AI;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using ThreeEyedGames;
using EnumsNET;

namespace Fenratro.Battle
{
    static class Helper
    {
        /// <summary>
        /// 设置projector的投影尺寸，空间的长和宽决定了投影的实际空间。
        /// </summary>
        public static void SetSize(this Projector proj, float length, float width)
        {
            // The orthographic size is half the length, and the aspect ratio is width over length.
            // Example: length 10 and width 4 give size 5 and aspect 4 / 5 * 0.5 = 0.4.
            proj.orthographicSize = length * 0.5f;
            proj.aspectRatio = width / proj.orthographicSize * 0.5f;
        }

        /// <summary>
        /// 设置projector的投影尺寸，空间的长和宽为projector近平面的长和宽，projector近平面必须为正方形。
        /// </summary>
        public static void SetSize(this Projector proj, float size)
        {
            proj.aspectRatio = 1;
            proj.orthographicSize = size;
        }

        /// <summary>
        /// 设置projector的投影深度，空间的高。
        /// </summary>
        public static void SetHeight(this Projector proj, float height)
        {
            proj.farClipPlane = height;
        }


        /// <summary>
        /// Every BattleProperty member becomes a global named by its member name, with an optional
        /// prefix, holding the unit's value. Equipment defence is taken as the equipment attack for
        /// HurtType.Less.
        /// </summary>
        public static void ApplyBattleUnitProperties(this Script script, BattleUnit unit, string prefix = "")
        {
            foreach (var prop in Enums.GetMembers<BattleProperty>())
            {
                script.Globals.Set(prefix + prop.Name, DynValue.NewNumber(unit[prop.Value]));
            }

            int equipDefence = unit.GetAttackFromEquip(HurtType.Less);
            script.Globals.Set(prefix + "EquipDefence", DynValue.NewNumber(equipDefence));
        }
        

        public static BattleProperty ToBattleProperty(this CharacterProperty prop)
        {
            BattleProperty result = BattleProperty.None;
            // The match is by member name, so a CharacterProperty only converts when
            // BattleProperty has a member with the same name.
            Enums.TryParse(prop.ToString(), out result);

            return result;
        }

        public static float GetHurtTypeGap(BattleUnit attacker, BattleUnit target, HurtType type)
        {
            // These types get no weapon gap, so they add no gap bonus.
            if (type == HurtType.Less || type == HurtType.None || type == HurtType.Other)
            {
                return 0;
            }

            // 雙刀雙劍算入劍刀加成
            if (type == HurtType.TwoSword)
            {
                type = HurtType.Sword;
            }

            if (type == HurtType.TwoBlade)
            {
                type = HurtType.Blade;
            }

            // 斬劍神功 劍刀平均攻擊
            if (type == HurtType.BladeSword)
            {
                float swordGap = GetHurtGap(HurtType.Sword, attacker, target);
                float bladeGap = GetHurtGap(HurtType.Blade, attacker, target);

                // Example: a sword gap of 40 and a blade gap of 20 give 30.
                return (swordGap + bladeGap) * 0.5f;
            }

            // 「無影神功」「九陽神功」不依賴劍法或刀法，僅與內功強度有關
            if (type == HurtType.Bow)
            {
                // Bow uses the raw inner-power (Neigong) difference, and unlike the other types it
                // is not clamped.
                return attacker.Neigong - target.Neigong;
            }

            return GetHurtGap(type, attacker, target);
        }

        static float GetHurtGap(HurtType type, BattleUnit attacker, BattleUnit target)
        {
            // Relies on each weapon HurtType value plus 300 being the matching BattleProperty
            // member. The difference is clamped to [-50, 100]: 180 against 60 gives 100, and 10
            // against 90 gives -50.
            BattleProperty prop = (BattleProperty) (type + 300);
            return Mathf.Clamp(attacker[prop] - target[prop], -50, 100);
        }
    }

    public class Indicator : IIndicator
    {
        /// <summary>
        /// Shader property IDs are looked up once per indicator and reused for every material call.
        /// </summary>
        protected readonly int _Degree;

        protected readonly int _InnerRadius;

        //
        // 摘要:
        //     投射的玩家
        protected IBattleComponent attacker;

        //
        // 摘要:
        //     當前技能
        protected ISkillNode skill;

        protected GameObject projector;
        protected Material material;

        public Indicator(GameObject projector, Material material)
        {
            _Degree = Shader.PropertyToID("_Degree");
            _InnerRadius = Shader.PropertyToID("_InnerRadius");
            this.projector = projector;
            this.material = material;
        }


        public virtual void Setup(IBattleComponent attacker, ISkillNode skill)
        {
            this.attacker = attacker;
            this.skill = skill;
            // The effective range includes the attacker's SkillRangeAdd, and the projector scale
            // below uses the same value.
            float range = skill.Selector.Range + attacker.SkillRangeAdd;

            // 將石心扇圓型面板限縮在選取半徑內
            float innerRadius = skill.Selector.MinRange / range * 0.5f;

            Projector childProjector = projector.GetComponentInChildren<Projector>();
            Decal decal = projector.GetComponentInChildren<Decal>();

            projector.transform.localScale = Vector3.one * range;

            if (childProjector)
            {
                // 設置projector的material
                childProjector.material = material;

                // 设置projector尺寸
                childProjector.SetSize(range);
            }

            if (decal)
            {
                decal.Material = material;
            }
            
            // The default is a full 360-degree ring. Materials without the property are left
            // alone, so the same Setup works for different shaders.
            if (material.HasProperty(_Degree))
            {
                material.SetFloat(_Degree, 360);
            }

            if (material.HasProperty(_InnerRadius))
            {
                material.SetFloat(_InnerRadius, innerRadius);
            }

            // 預設位置
            projector.transform.position = attacker.Position;
        }

        /// <summary>
        /// The base class accepts any point unchanged; subclasses narrow this.
        /// </summary>
        public virtual bool GetAvaliablePoint(ref Vector3 point)
        {
            return true;
        }

        public virtual void Update(ref Vector3 point)
        {
        }

        public virtual void Show()
        {
            projector.SetActive(true);
        }

        public virtual void Hide()
        {
            projector.SetActive(false);
        }
    }

    /// <summary>
    /// 以玩家為圓心 但是會被牆擋住
    /// </summary>
    public class MovableCircleIndicator : Indicator
    {
        private LayerMask mask;

        private RaycastHit hit;

        public MovableCircleIndicator(GameObject projector, Material material, LayerMask mask)
            : base(projector, material)
        {
            this.mask = mask;
        }

        public override void Setup(IBattleComponent attacker, ISkillNode skill)
        {
            base.Setup(attacker, skill);

            // Clears the inner radius set by the base class, so the circle is drawn solid.
            if (material.HasProperty(_InnerRadius))
            {
                material.SetFloat(_InnerRadius, 0);
            }
        }

        public override void Update(ref Vector3 point)
        {
            // MinRange, not Range, limits how far this circle may move from the attacker.
            Vector3 forward = point - attacker.Position;

            forward.y = 0;

            // Example: with the attacker at the origin, an aim of (6,0,8) and a MinRange of 5, the
            // offset is clamped to (3,0,4).
            if (forward.magnitude > skill.Selector.MinRange)
            {
                forward = Vector3.ClampMagnitude(forward, skill.Selector.MinRange);

                // The clamped point takes the attacker's height. The linecast below moves it onto
                // the ground if it hits, and otherwise that height is kept.
                point = attacker.Position + forward;

                // point linecast
                if (Physics.Linecast(point + Vector3.up * GameConfig.NpcCapsuleHeight,
                    point + Vector3.down * GameConfig.NpcCapsuleHeight, out hit, mask, QueryTriggerInteraction.Ignore))
                {
                    point.y = hit.point.y;
                }
            }

            // 刷新位置
            projector.transform.position = point;
            base.Update(ref point);
        }
    }

    /// <summary>
    /// 以滑鼠為準確認攻擊點
    /// </summary>
    public class RaycastUnitIndicator : Indicator
    {
        private RaycastHit hit;
        private float distance;
        private LayerMask mask;

        public RaycastUnitIndicator(GameObject projector, Material material, float distance, LayerMask mask) : base(
            projector, material)
        {
            this.distance = distance;
            this.mask = mask;
        }

        // 攻擊點會是敵人的坐標
        public override bool GetAvaliablePoint(ref Vector3 point)
        {
            // The world point is turned back into a screen position and cast from the main camera,
            // limited by distance and mask.
            Vector3 screenPoint = Camera.main.WorldToScreenPoint(point);
            if (Physics.Raycast(Camera.main.ScreenPointToRay(screenPoint), out hit, distance, mask))
            {
                // A hit counts only when its collider has an EntityBridge whose entity has a
                // BattleUnit; otherwise the result is null.
                var b = hit.collider.GetComponent<EntityBridge>()?.Entity?.GetComponent<BattleUnit>();

                if (b != null && IsSkillTarget(b))
                {
                    // A valid hover snaps the point to the unit's position, so the skill aims at
                    // the unit and not at the cursor.
                    point = b.Position;
                    return true;
                }
            }

            return false;
        }

        public override void Update(ref Vector3 point)
        {
            // The return value is ignored: the point changes only while a valid target is under
            // the cursor and is otherwise left as given.
            GetAvaliablePoint(ref point);
        }

        /// <summary>
        /// 角色是否為此技能釋放對象
        /// </summary>
        protected bool IsSkillTarget(BattleUnit unit)
        {
            bool isEnemy = attacker.IsEnemy(unit);
            // Enemy skills target only enemies; every other AffectedType targets non-enemies.
            if (skill.AffectedType == Affected.Enemy)
            {
                return isEnemy;
            }

            return !isEnemy;
        }
    }

    /// <summary>
    /// 只會與玩家旋轉 例：圓弧技  群體光環羅盤
    /// </summary>
    public class RotationIndicator : Indicator
    {
        public RotationIndicator(GameObject projector, Material material) : base(projector, material)
        {
        }

        public override void Update(ref Vector3 point)
        {
            Vector3 forward = point - attacker.Position;
            forward.y = 0;

            // Only the direction changes; the position stays at the attacker, where Setup placed
            // it.
            projector.transform.forward = forward.normalized;
        }
    }

    public class SegmentIndicator : RotationIndicator
    {
        public SegmentIndicator(GameObject projector, Material material) : base(projector, material)
        {
        }

        public override void Setup(IBattleComponent attacker, ISkillNode skill)
        {
            base.Setup(attacker, skill);

            if (skill.Selector is SegmentSelector selector)
            {
                // A segment selector replaces the 360 degrees set by the base class with its own
                // arc width.
                material.SetFloat(_Degree, selector.Degree);
            }
        }
    }

    /// <summary>
    /// 矩形 以玩家為準
    /// </summary>
    public class RectangleIndicator : Indicator
    {
        public RectangleIndicator(GameObject projector, Material material) : base(projector, material)
        {
        }

        public override void Setup(IBattleComponent attacker, ISkillNode skill)
        {
            base.Setup(attacker, skill);

            // The skill's selector must be a RectangleSelector, because the cast result is used
            // without a null check.
            RectangleSelector selector = skill.Selector as RectangleSelector;

            float range = selector.Range + attacker.SkillRangeAdd;

            // 角色長 X方向
            // 寬 Y方向 
            // 技能長度 Z方向

            // 角色長   寬 技能長度
            projector.transform.localScale = new Vector3(selector.Width, 2, range);

            // The child projector is sized to the same range and width so its projection matches
            // the scaled box.
            Projector childProjector = projector.GetComponentInChildren<Projector>();
            if (childProjector)
            {
                childProjector.SetSize(range, selector.Width);
            }
        }

        public override void Update(ref Vector3 point)
        {
            Vector3 forward = point - attacker.Position;
            forward.y = 0;
            // Example: a range of 6 puts the rectangle's centre 3 units ahead of the attacker, so
            // it runs from the attacker to the full range.
            forward = forward.normalized * (skill.Selector.Range + attacker.SkillRangeAdd);
            projector.transform.position = attacker.Position + forward * 0.5f;
            projector.transform.forward = forward;
        }
    }

    public class DestinationIndicator : Indicator
    {
        protected GameObject destination;

        protected NavMeshHit navMeshHit;

        protected RaycastHit raycastHit;

        protected LayerMask groundMask;

        /// <summary>
        /// The path object and the corner array are reused on every update to avoid allocations.
        /// </summary>
        protected NavMeshPath path = new NavMeshPath();

        // 用來儲存返回值的矩陣 必須指定容量20
        protected Vector3[] result = new Vector3[20];

        public DestinationIndicator(GameObject destination, GameObject projector, Material material, LayerMask mask)
            : base(projector, material)
        {
            this.destination = destination;
            groundMask = mask;
        }

        public override void Show()
        {
            base.Show();
            Logger.Log("Show" + destination.name);
            destination.SetActive(true);
        }

        public override void Hide()
        {
            base.Hide();
            Logger.Log("Hide" + destination.name);
            destination.SetActive(false);
        }

        public override void Setup(IBattleComponent attacker, ISkillNode skill)
        {
            base.Setup(attacker, skill);
            // The marker's diameter matches the attacker's footprint.
            destination.transform.localScale = Vector3.one * attacker.Radius * 2;
        }

        public override void Update(ref Vector3 point)
        {
            // The marker is visible only while the aim resolves to a reachable point; it hides on
            // failure.
            if (GetAvaliablePoint(ref point))
            {
                if (!destination.activeInHierarchy)
                {
                    Logger.Log("Update" + destination.name);
                    destination.SetActive(true);
                }
                destination.transform.position = point;
                return;
            }

            if (destination.activeInHierarchy)
            {
                destination.SetActive(false);
            }
        }

        public override bool GetAvaliablePoint(ref Vector3 point)
        {
            // Points beyond Range are pulled back along the same horizontal direction and keep
            // their original height.
            if (attacker.Position.HorizontalDistance(point) > skill.Selector.Range)
            {
                float height = point.y;
                Vector3 forward = point - attacker.Position;
                forward.y = 0;
                forward = Vector3.ClampMagnitude(forward, skill.Selector.Range + attacker.SkillRangeAdd);
                point = attacker.Position + forward;
                point.y = height;
            }

            // 起跑點
            Vector3 sourcePosition = attacker.Position + Vector3.up * GameConfig.NpcCapsuleHeight;
            // 選擇之終點
            Vector3 targetPosition = point + Vector3.up * GameConfig.NpcCapsuleHeight;
            // raycast
            if (!Physics.Linecast(sourcePosition, targetPosition, out raycastHit, groundMask, QueryTriggerInteraction.Ignore))
            {
                // Mask區域內
                // 若沒有碰撞到終點的地面Mesh，尋找離終點最近的地面
                if (!NavMesh.SamplePosition(point, out navMeshHit, attacker.Radius * 4, BattleController.AreaMask))
                {
                    // 離終點最近的地面是 無效點
                    return false;
                }

                // 確認起點到最近地面位置無牆壁
                if (!Physics.Linecast(sourcePosition, navMeshHit.position + Vector3.up * GameConfig.NpcCapsuleHeight, out raycastHit, groundMask, QueryTriggerInteraction.Ignore))
                {
                    // 起跑點與最近的地面位置之間沒有牆壁 則指示器座標設定在那邊
                    point = navMeshHit.position;
                    return true;
                }

                // 計算起跑點到離終點最近的地面的Path
                if (!NavMesh.CalculatePath(attacker.Position, navMeshHit.position, BattleController.AreaMask, path))
                {
                    // 此Path無效
                    return false;
                }

                // 找出Path中最接近終點的座標
                int count = path.GetCornersNonAlloc(result);
                point = result[count - 1];
                return true;
            }
            
            // 目標為牆壁
            targetPosition = raycastHit.point + Vector3.down * GameConfig.NpcCapsuleHeight;
            // The wall branch samples the ground below the hit, within four attacker radii, and
            // walks the navmesh path to it.
            if (!NavMesh.SamplePosition(targetPosition, out navMeshHit, attacker.Radius * 4, BattleController.AreaMask))
            {
                Logger.LogError("DestinationIndicator NavMesh.SamplePosition error !!");
                
                // 離終點最近的地面是無效點
                return false;
            }

            // 計算起點到最近地面位置的Path
            if (!NavMesh.CalculatePath(attacker.Position, navMeshHit.position, BattleController.AreaMask, path))
            {
                Logger.LogError("DestinationIndicator NavMesh.CalculatePath error !!");
                // 此Path無效
                return false;
            }

            // The last corner of the path is its end, so the marker sits where the unit would
            // actually stop.
            int count2 = path.GetCornersNonAlloc(result);
            if (count2 == 0)
            {
                Logger.LogError("DestinationIndicator NavMesh.GetCornersNonAlloc == 0 !!");

                return false;
            }
            
            point = result[count2 - 1];
            return true;

        }
    }
}
