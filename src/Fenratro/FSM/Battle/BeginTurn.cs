/*
 * Opens a new turn after awaiting 0.1f, returning early if CheckLose reports a loss. It then calls
 * NextTurn, fires BeginTurn with the turn number on each unit and clears its waiting flag. After
 * that it fires the controller's BeginTurn, plays the UI animation on turn 1 only, and queues
 * CREATE, TALK or FINISHED.
 */
using System;
using System.Collections.Generic;

namespace Fenratro.FSM.Battle
{
	public class BeginTurn : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
	{
		/// <summary>
		/// This buffer is reused across turns and sized to the unit cap. It is filled and cleared
		/// within one OnEnable, so the handlers run over a copy of Controller.Unit.
		/// </summary>
		List<Fenratro.Battle.BattleUnit> units = new List<Fenratro.Battle.BattleUnit>(Fenratro.Battle.BattleController.MaxUnitCount);

		public string GetNextState()
		{
			if (fsm.HasCreateInfo) return "CREATE";
			else if (fsm.HasTalk) return "TALK";
			return "FINISHED";
		}

		protected override async void OnEnable()
		{
			base.OnEnable();
			await 0.1f;

			if(fsm.Controller.CheckLose())
			{
				return;
			}

			fsm.Controller.NextTurn();
			units.AddRange(fsm.Controller.Unit);

			units.ForEach(new Action<Fenratro.Battle.BattleUnit>((unit) =>
			{				
				unit.OnEvent(Fenratro.Battle.BattleEventType.BeginTurn, fsm.Controller.Turn);
				unit.IsWaiting = false;
			}));
			units.Clear();

			fsm.Controller.OnEvent(Fenratro.Battle.BattleEventType.BeginTurn, fsm.Controller.Turn);

            if(fsm.Controller.Turn == 1)
            {
                fsm.ui.PlayAnimation(true);
            }

			fsm.Controller.Print("MsgBeginTurn", fsm.Controller.Turn);

			// Next Action
			var next = GetNextState();			
			DelaySendEvent(next);
		}
	}
}
