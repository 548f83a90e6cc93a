/*
 * Starts a battle. It closes any open talk UI, starts the controller, prints the begin message and
 * raises the controller's BeginBattle event. It then refreshes the properties of every unit and
 * fires BeginBattle on each one. Finally it queues the next state: CREATE while creation info is
 * pending, then TALK, else FINISHED.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.FSM.Battle
{
	public class BeginBattle : BattleStateMachine.BattleState, BattleStateMachine.INextEvent
	{
		public string GetNextState()
		{
			if (fsm.HasCreateInfo) return "CREATE";
			else if (fsm.HasTalk) return "TALK";
			return "FINISHED";
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			if(fsm.uiManager.Get<UI.UITalk>())
			{
				fsm.uiManager.Close<UI.UITalk>();
			}	

			fsm.Controller.Start();
			fsm.Controller.Print("MsgBeginBattle", fsm.Config.Id);
			fsm.Controller.OnEvent(Fenratro.Battle.BattleEventType.BeginBattle);

			{
				Action<Fenratro.Battle.BattleUnit> func = (unit) =>
				{              
					Fenratro.Battle.Helper.ApplyBattleUnitProperties(Data.Formula.SharedScript,unit);
					unit.OnEvent(Fenratro.Battle.BattleEventType.BeginBattle);
				};
				List<Fenratro.Battle.BattleUnit> invokes = new List<Fenratro.Battle.BattleUnit>();
				invokes.AddRange(fsm.Controller.Unit);
				for (var idx = 0; idx < invokes.Count; idx++)
				{
					func?.Invoke(invokes[idx]);
				}

				// Units that are in Controller.Unit after the first pass but were not in the
				// snapshot, such as ones added while it ran, get the same treatment; Except also
				// drops duplicates.
				var noInvokes = fsm.Controller.Unit.Except(invokes).ToList();
				if(noInvokes.Count > 0)
				{
					for (var idx = 0; idx < noInvokes.Count; idx++)
					{
						func?.Invoke(noInvokes[idx]);
					}
				}
			}

			DelaySendEvent(GetNextState());         
		}
    }
}
