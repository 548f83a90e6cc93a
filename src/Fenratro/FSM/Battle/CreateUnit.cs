/*
 * Spawns queued units one at a time. It copies the pending creation infos and works out the next
 * state from the previous state. For each info it pans the camera to the spawn point, creates the
 * unit and fires BeginBattle on it. It then pans back and sends the stored next state once the
 * tween completes.
 */
using System.Collections.Generic;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Utility;

namespace Fenratro.FSM.Battle
{
	public class CreateUnit : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
	{
		string nextState = string.Empty;

		protected override void OnEnable()
		{
			base.OnEnable();

			var list = new List<Fenratro.Battle.BattleCreateInfo>(fsm.preCreateInfos);
			// With nothing queued, the next state comes straight from the previous state, or is
			// FINISHED if that state doesn't implement INextEvent.
			if(!list.HasData())
			{
				var lastEvent = fsm.lastEnabledState as BattleStateMachine.INextEvent;
				nextState = lastEvent != null ? lastEvent.GetNextState() : "FINISHED";
				SendEvent(nextState);
				return;
			}

			CreateAsync(list);
		}

		private async void CreateAsync(List<Fenratro.Battle.BattleCreateInfo> list)
		{
            // The camera returns to the current unit, or to the first spawn point when there is no
            // current unit.
            var last = fsm.Controller.Current == null ? list[0].Position : fsm.Controller.Current.Position;
			fsm.preCreateInfos.Clear();
			var lastEvent = fsm.lastEnabledState as BattleStateMachine.INextEvent;
			if (lastEvent != null)
			{
				nextState = lastEvent.GetNextState();
			}
			else
			{
				nextState = "FINISHED";
			}
			Logger.Log(("CreateNextEvent = " + nextState));

			foreach(var info in list)
			{
                // 轉移鏡頭
                fsm.cameraTarget.DOMove(info.Position, 0.2f);
				fsm.CreateBattleUnits(new List<BattleCreateInfo>() { info }).ForEach(unit => unit.OnEvent(BattleEventType.BeginBattle));
				await 0.1f;
			}

            fsm.cameraTarget.DOMove(last, 0.5f).OnComplete(()=> 
            {
                SendEvent(nextState);
            });
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			// Remove this state's transitions
			foreach (var transition in transitions)
				RemoveTransition(transition);
		}

		/// <summary>
		/// Returns the cached choice, so a state that follows this one and asks it for the next
		/// state gets the previous state's answer.
		/// </summary>
		public string GetNextState()
		{
			return nextState;
		}
	}
}
