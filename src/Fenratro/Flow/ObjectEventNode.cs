using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fenratro.Flow
{
	/// <summary>
	/// 掛在物件事件上的節點: 事件觸發時把參數放進 objectListNode, 再執行 actionNode
	/// </summary>
	public abstract class ObjectEventNode : OutputNode<bool>, IEventNode
	{
		protected ActionNode actionNode;

		protected EventInfo memberInfo;

		protected OutputNode objectNode;

		public List<OutputNode> objectListNode = new List<OutputNode>();

		private object target;
		private Delegate handler;

		public virtual void Register()
		{
			target = objectNode?.GetValue();
			if (target == null || memberInfo == null)
			{
				return;
			}
			handler = handler ?? CreateHandler(memberInfo.EventHandlerType);
			memberInfo.AddEventHandler(target, handler);
		}

		public virtual void Unregister()
		{
			if (target != null)
			{
				memberInfo.RemoveEventHandler(target, handler);
				target = null;
			}
		}

		protected virtual void OnCallback()
		{
			actionNode?.GetValue();
		}

		private void OnEvent(object[] args)
		{
			for (int i = 0; i < args.Length && i < objectListNode.Count; i++)
			{
				(objectListNode[i] as IInput)?.SetValue(args[i]);
			}
			OnCallback();
		}

		private Delegate CreateHandler(Type type)
		{
			var parameters = type.GetMethod("Invoke").GetParameters()
				.Select(p => Expression.Parameter(p.ParameterType, p.Name))
				.ToArray();
			var args = Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object))));
			var method = typeof(ObjectEventNode).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance);
			return Expression.Lambda(type, Expression.Call(Expression.Constant(this), method, args), parameters).Compile();
		}
	}
}
