/*
 * Base types for game-side flow actions, plus a branch node and an NPC create/remove action.
 * GameAction gives actions a type-name text form and lookup of entities by id. CreateRemoveAction
 * sends GetValue to Create or Remove according to its state field, and offers helpers that read
 * the graph's "Transform" and Entity variables. CreateRemoveNpcAction places an NPC, relative to a
 * movie transform when one is set, or parks it at the origin and flags it as removed.
 */
using Artemis;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Flow
{
    #region Base
    public abstract class GameAction : ActionNode
    {
        public override string ToString()
        {
            return GetType().Name;
        }

        protected Entity GetEntity(string npcId)
        {
            return this.GetEntityByNode(npcId);
        }
    }
    #endregion

    [Description("行程/分歧")]
    public class BranchAction : GameAction
    {
        /// <summary>
        /// Only the condition and the two indices are serialized. trueNode and falseNode are
        /// JsonIgnore and are not filled in this class.
        /// </summary>
        [Argument("條件")]
        public OutputNode<bool> conditionNode;
        [Argument("成立")]
        public int trueNodeIndex = -1;
        [Argument("失敗")]
        public int falseNodeIndex = -1;
        [JsonIgnore]
        public ActionNode trueNode;
        [JsonIgnore]
        public ActionNode falseNode;

        public override string ToString()
        {
            return $"{conditionNode}";
        }
    }

    public abstract class CreateRemoveAction : GameAction
    {
        public enum ObjectState
        {
            Create, Remove
        }
        [InputField("Create = 創造, Remove = 移除", true)]
        public ObjectState state;
        [InputField("物件編號", true)]
        public string id;
        [InputField("位置", true)]
        public Vector3 position;
        [JsonIgnore]
        protected GameObject gameObject;
        [JsonIgnore]
        protected Entity entity;

        /// <summary>
        /// Reads the "Transform" graph variable. It returns null when there is no graph or no such
        /// variable, and a non-Transform value makes the cast throw.
        /// </summary>
        protected Transform GetMoviePoint()
        {
            Transform moviePoint = null;
            if (Graph != null)
            {
                moviePoint = (Transform)Graph.GetVariable("Transform");
            }
            return moviePoint;
        }

        /// <summary>
        /// A null argument falls back to the graph's Entity variable; the chosen entity is stored
        /// in the entity field before it is deleted.
        /// </summary>
        protected void RemoveEntity(Entity sysEntity)
        {
            if (sysEntity == null)
            {
                entity = Graph?.GetVariable<Entity>();
            }
            else
            {
                entity = sysEntity;
            }

            if (entity == null)
            {
                Logger.LogError($"找不到 {id} 的 Enity !!");
                return;
            }
            Game.EntityManager.DeleteEntity(entity);
        }

        /// <summary>
        /// Outside play mode nothing runs and false is returned; otherwise the base result is
        /// returned after the chosen branch runs.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            switch (state)
            {
                case ObjectState.Create:
                    Create();
                    break;
                case ObjectState.Remove:
                    Remove();
                    break;
            }
            return base.GetValue();
        }

        protected virtual void Create()
        {

        }

        protected virtual void Remove()
        {

        }
    }

    [Description("動作/全域設定/創造或移除NPC")]
    public class CreateRemoveNpcAction : CreateRemoveAction
    {
        [InputField("角度", true)]
        public Vector3 eular;

        protected override void Create()
        {
            var npc = GetEntity(id);
            if (npc == null)
            {
                Logger.LogError("NpcItem沒有這個Id" + id);
                return;
            }
            Vector3 worldPosition = position;
            Vector3 worldEular = eular;
            // With a movie point, position and eular are offsets in its frame. If the point is at
            // (10,0,0) and rotated 90° about Y, position (0,0,1) becomes (11,0,0). Eular (0,30,0)
            // is unchanged by that rotation and is added to local angles (0,90,0), giving
            // (0,120,0).
            var moviePoint = GetMoviePoint();
            if (moviePoint != null)
            {
                //動畫進行中取得變形後的位置方向
                Vector3 deltaPosition = moviePoint.rotation * position;
                worldPosition = moviePoint.position + deltaPosition;
                Vector3 deltaEular = moviePoint.rotation * eular;
                worldEular = moviePoint.localEulerAngles + deltaEular;
            }

            var pos = npc.GetComponent<PositionComponent>();
            pos.Position = worldPosition;
            pos.Forward = Quaternion.Euler(worldEular) * Vector3.forward;
            // A component cached under this id in the graph's NpcObjectComponent table takes
            // precedence over the entity's own component.
            var obj = GetObject() ?? npc.GetComponent<NpcObjectComponent>();
            if (obj != null)
            {
                obj.isRemove = false;
                obj.RegisterBehavior();
                if (obj.Object != null)
                {

                    obj.Object.transform.position = worldPosition;
                    obj.Object.transform.forward = pos.Forward;
                    obj.Object.SetOnTerrain(worldPosition);
                    // The move component is synced to the same position and facing written to
                    // PositionComponent.
                    var move = npc.GetComponent<NpcMoveComponent>();
                    if (move != null)
                    {
                        move.Position = pos.Position;
                        move.Forward = pos.Forward;
                    }
                    if (!obj.Object.activeSelf)
                    {
                        obj.Object.SetActive(true);
                    }
                }
            }
        }

        private NpcObjectComponent GetObject()
        {
            if (Graph != null)
            {
                // The table maps NPC id to pairs of object and culling components; only the object
                // half is used.
                var obj_com = Graph?.GetVariable<Dictionary<string, (NpcObjectComponent, CullingComponent)>>("NpcObjectComponent");
                if (obj_com != null && obj_com.TryGetValue(id, out var tuple))
                {
                    return tuple.Item1;
                }
            }
            return null;
        }

        protected override void Remove()
        {
            // An empty id removes the graph's own Entity instead of looking one up.
            var npc = id.IsNullOrEmpty() ? Graph.GetVariable<Entity>() : GetEntity(id);
            if (npc == null)
            {
                Logger.LogError("NpcItem沒有這個Id" + id);
                return;
            }

            position = Vector3.zero;
            var pos = npc.GetComponent<PositionComponent>();
            if (pos != null)
            {
                pos.Position = position;
                var obj = GetObject() ?? npc.GetComponent<NpcObjectComponent>();
                if (obj != null)
                {
                    obj.isRemove = true;
                    // Passes null to NpcUnregister when the component has no Npc.
                    Game.Time.NpcUnregister(obj.Npc?.Id);
                }
                if (obj != null && obj.Object != null)
                {
                    obj.Object.transform.position = position;
                    obj.Object.transform.forward = pos.Forward;
                    //移除NPC時移動至(0 , 0, 0)，但卻不將他刪除
                    var move = npc.GetComponent<NpcMoveComponent>();
                    if (move != null)
                    {
                        move.Position = pos.Position;
                        move.Forward = pos.Forward;
                    }
                }
            }
            else
            {
                Logger.LogError("pos == null " + id);
            }
        }

        public override string ToString()
        {
            // A null id prints as NULL.
            return this.state + " NPC編號 " + (id ?? "NULL");
        }

    }
}
