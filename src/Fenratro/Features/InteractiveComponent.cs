using System;
using Artemis;
using Fenratro.Flow;
using UnityEngine;

namespace Fenratro.Features
{
	/// <summary>
	/// NPC 的互動事件: 行為流程圖中的事件節點掛在這些事件上
	/// </summary>
	public class InteractiveComponent : IGameComponent
	{
		public event Action<GameObject> ClickEvent;
		public event Action PlayerEnterEvent;
		public event Action PlayerLeaveEvent;
		public event Action StealFailEvent;
		public event Action StealSuccessEvent;

		private BaseFlowGraph behaviour;
		private Entity owner;

		public InteractiveComponent(BaseFlowGraph behaviour)
		{
			this.behaviour = behaviour;
		}

		public void OnEnabled(Entity e)
		{
			owner = e;
			Register();
		}

		public void OnDisabled(Entity e)
		{
			behaviour?.UnregisterEvent();
			owner = null;
		}

		public void ReSetBehaviour(BaseFlowGraph behaviour)
		{
			this.behaviour?.UnregisterEvent();
			this.behaviour = behaviour;
			Register();
		}

		public void OnClick(GameObject go)
		{
			ClickEvent?.Invoke(go);
		}

		public void OnPlayerEnter()
		{
			PlayerEnterEvent?.Invoke();
		}

		public void OnPlayerLeave()
		{
			PlayerLeaveEvent?.Invoke();
		}

		public void OnStealSuccess()
		{
			StealSuccessEvent?.Invoke();
		}

		/// <summary>
		/// 偷竊失敗: 有劇情接手時回傳 true
		/// </summary>
		public bool OnStealFail()
		{
			if (StealFailEvent == null)
			{
				return false;
			}
			StealFailEvent();
			return true;
		}

		private void Register()
		{
			if (behaviour == null || owner == null)
			{
				return;
			}
			behaviour.AddVariableIfNotFound<Entity>().SetValue(owner);
			behaviour.RegisterEvent();
		}
	}
}
