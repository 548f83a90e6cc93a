/*
 * Event nodes that bind to a named C# event on the graph entity's InteractiveComponent and hold
 * their child actions in a MultiAction. Each subclass passes its event name to the base
 * constructor, which finds the event by reflection. Register then reads the "Entity" graph
 * variable and hands its InteractiveComponent to the inherited registration. The generic base adds
 * a typed ValueNode to the inherited objectListNode, and WeatherNode compares that node's value in
 * OnCallback.
 */
using Artemis;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Fenratro.Flow
{
    #region Base
    [JsonObjectAttribute]
    public abstract class GameEventNode : ObjectEventNode, IEnumerable<ActionNode>
    {
        /// <summary>
        /// GetEvent returns null when InteractiveComponent has no public event of that name, so the
        /// string must match exactly.
        /// </summary>
        public GameEventNode(string eventName)
        {
            actionNode = new MultiAction();
            memberInfo = typeof(InteractiveComponent).GetEvent(eventName);
        }

        public override void Register()
        {
            // Needs an "Entity" variable whose entity has an InteractiveComponent; otherwise
            // registration is silently skipped.
            var obj = Graph.GetVariable<Entity>()?.GetComponent<InteractiveComponent>();
            if (obj != null)
            {
                objectNode = new VariableNode<InteractiveComponent>(obj);
                base.Register();
            }
        }

        public override bool GetValue()
        {
            return true;
        }

        /// <summary>
        /// Add together with IEnumerable allows collection-initializer syntax. The enumeration also
        /// lets BaseFlowGraph.Flatten reach and bind the child actions.
        /// </summary>
        public void Add(ActionNode item)
        {
            (actionNode as MultiAction).Add(item);
        }

        public void Remove(ActionNode item)
        {
            (actionNode as MultiAction).Remove(item);
        }

        #region IEnumerable interface
        public IEnumerator<ActionNode> GetEnumerator()
        {
            return (actionNode as MultiAction).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return (actionNode as MultiAction).GetEnumerator();
        }
        #endregion
    }

    [JsonObjectAttribute]
    public abstract class GameEventNode<T> : GameEventNode
    {
        [JsonIgnore]
        public ValueNode<T> node;

        public GameEventNode(string eventName) : base(eventName)
        {
            // Appended to objectListNode at construction, so each instance carries exactly one
            // such slot.
            node = new ValueNode<T>();
            objectListNode.Add(node);
        }
    }
    #endregion

    [Description("事件/點擊")]
    public class ClickNode : GameEventNode<GameObject>
    {
        /// <summary>
        /// The event name must match an event declared on InteractiveComponent.
        /// </summary>
        public ClickNode() : base("ClickEvent")
        {

        }
    }

    [Description("事件/時間(暫無作用)")]
    public class DataTimeNode : GameEventNode<DateTime>
    {
        [InputField("時間(特殊填法)", true)]
        public string time;
        [JsonIgnore]
        private CronSyntex cron;


        public DataTimeNode() : base("TimeEvent")
        {

        }

        public override void Register()
        {
            // The cron parser is rebuilt from time on each Register, before the base registration.
            cron = new CronSyntex(time);
            base.Register();
        }

        protected override void OnCallback()
        {
        }

        public override string ToString()
        {
            return "時間事件" + time ?? "null\n" + (actionNode as MultiAction).ToString();
        }
    }

    [Description("事件/玩家進入")]
    public class PlayerEnterNode : GameEventNode
    {
        [InputField("距離 (最大 20，填 0 為預設值 5)", true)]
        public float distance;

        public PlayerEnterNode() : base("PlayerEnterEvent")
        {

        }

        public override string ToString()
        {
            return "玩家進入" + actionNode.ToString();
        }
    }

    [Description("事件/玩家離開")]
    public class PlayerLeaveNode : GameEventNode
    {
        public PlayerLeaveNode() : base("PlayerLeaveEvent")
        {

        }

        public override string ToString()
        {
            return "玩家離開" + actionNode.ToString();
        }
    }

    [Description("事件/偷竊失敗")]
    public class StealFailNode : GameEventNode
    {
        public StealFailNode() : base("StealFailEvent")
        {

        }

        public override string ToString()
        {
            return "偷竊失敗" + actionNode.ToString();
        }
    }

    [Description("事件/偷竊成功")]
    public class StealSuccessNode : GameEventNode
    {
        public StealSuccessNode() : base("StealSuccessEvent")
        {

        }

        public override string ToString()
        {
            return "偷竊成功" + actionNode.ToString();
        }
    }

    [Description("事件/天氣 (暫無作用)")]
    public class WeatherNode : GameEventNode<int>
    {
        [InputField("天氣", true)]
        public int weather;

        public WeatherNode() : base("WeatherEvent")
        {
        }

        protected override void OnCallback()
        {
            // Forwards only when the stored value equals the configured weather: with weather 2, a
            // value of 2 fires and 3 is ignored.
            if (this.weather == node.GetValue())
            {
                base.OnCallback();
            }
        }
    }

    [Description("事件/任務事件(暫無作用)")]
    public class QuestEventNode : GameEventNode
    {
        [InputField("任務編號", true)]
        public string questId;
        [InputField("任務狀態", true)]
        public QuestState type;

        public QuestEventNode() : base("QuestEvent")
        {

        }

        public override void Register()
        {
            base.Register();
        }

        public override string ToString()
        {
            return "任務事件 " + questId + " " + type;
        }
    }
}
