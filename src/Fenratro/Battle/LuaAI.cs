/*
 * Drives a motivational AI from a Lua script run through MoonSharp. The constructor exposes the
 * AIStatus and Affected statics plus the unit and controller as globals, then runs the script. It
 * binds each global function whose name matches a BattleEventType member as an event handler. A
 * global function matching a FunctionName member replaces the matching scoring method, and a
 * missing one falls back to the base implementation. The scoring overrides log any script error
 * and return AIStatus.Rest or 0. OnEvent calls the bound handler directly without that guard.
 */
using MoonSharp.Interpreter;
using System;
using Fenratro.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Utility;
using EnumsNET;

namespace Fenratro.Battle
{
	public class LuaAI : MotivationalAI
	{
		static LuaAI()
		{
			// Registers the types with MoonSharp so instances passed to or returned from scripts
			// can be marshalled as userdata.
			UserData.RegisterType<AIStatus>();
			UserData.RegisterType<BattleUnit>();
			UserData.RegisterType<BattleController>();
		}

		/// <summary>
		/// 腳本中的函數名稱
		/// </summary>
		enum FunctionName
		{
			GetStatus,
			GetAttackScore,
			GetHealScore,
			GetAttackSkillScore,
			GetHealSkillScore
		}

		Script script;
		private Func<IEnumerable<IBattleComponent>, IEnumerable<IBattleComponent>, AIStatus> funcGetStatus;
		private Func<IBattleComponent, float> funcGetAttackScore;
		private Func<IBattleComponent, float> funcGetHealScore;
		private Func<ISkillNode, float> funcGetAttackSkillScore;
		private Func<ISkillNode, float> funcGetHealSkillScore;
		private Dictionary<BattleEventType, LuaBattleEventHandler> funcTable = new Dictionary<BattleEventType, LuaBattleEventHandler>();

		public LuaAI(IBattleComponent unit, BattleController controller, string luaCode) : base(unit, controller)
		{
			script = new Script();
			script.Globals["AIStatus"] = UserData.CreateStatic<AIStatus>();
			script.Globals["Affected"] = UserData.CreateStatic<Affected>();
			// 測試用
			script.Globals["unit"] = unit;
			script.Globals["controller"] = controller;
			// The script must run before the lookups below, because they read the global functions
			// it defines.
			script.DoString(luaCode);

			#region 註冊戰鬥事件
			var enums = Enums.GetMembers<BattleEventType>();
			foreach (var e in enums)
			{
				var value = script.Globals.Get(e.Name);
				if (value != null && value.Function != null)
				{
					// Two enum member names sharing one value would map to the same key, so this
					// throws instead of silently overwriting.
					if (funcTable.ContainsKey(e.Value))
					{
						throw new Exception("有重複的函式 " + e);
					}
					funcTable.Add(e.Value, value.Function.Call);
				}
			}
			#endregion

			#region 註冊Evaluate函式
			var evaluateFuncTable = new Dictionary<FunctionName, LuaBattleEventHandler>();
			var evaluateFuncs = Enums.GetMembers<FunctionName>();
			foreach (var e in evaluateFuncs)
			{
				var value = script.Globals.Get(e.Name);
				if (value != null && value.Function != null)
				{
					if (evaluateFuncTable.ContainsKey(e.Value))
					{
						throw new Exception("有重複的函式 " + e);
					}
					evaluateFuncTable.Add(e.Value, value.Function.Call);
				}
			}
			if (evaluateFuncTable.ContainsKey(FunctionName.GetStatus))
			{
				funcGetStatus = (enemys, allys) =>
				{
					// Builds the attack and heal skill lists using this instance's own skill
					// scoring, which may itself be script-defined. Both lists are passed to the
					// script's GetStatus along with the enemies and allies.
					var skillNodeAttackArray = GetSkills(GetAttackSkillScore).ToArray();
					var skillNodeHealArray = GetSkills(GetHealSkillScore).ToArray();
					// The script's return value is converted to AIStatus. A conversion failure is
					// caught in GetStatus, which falls back to Rest.
					return evaluateFuncTable[FunctionName.GetStatus](enemys, allys, skillNodeAttackArray, skillNodeHealArray).ToObject<AIStatus>();
				};
			}
			else
			{
				funcGetStatus = base.GetStatus;
			}
			if (evaluateFuncTable.ContainsKey(FunctionName.GetAttackScore))
			{
				// The script's result is read as a Lua number and narrowed to float.
				funcGetAttackScore = target => (float)evaluateFuncTable[FunctionName.GetAttackScore](target).Number;
			}
			else
			{
				funcGetAttackScore = base.GetAttackScore;
			}
			if (evaluateFuncTable.ContainsKey(FunctionName.GetHealScore))
			{
				funcGetHealScore = target => (float)evaluateFuncTable[FunctionName.GetHealScore](target).Number;
			}
			else
			{
				funcGetHealScore = base.GetHealScore;
			}
			if (evaluateFuncTable.ContainsKey(FunctionName.GetAttackSkillScore))
			{
				funcGetAttackSkillScore = skill => (float)evaluateFuncTable[FunctionName.GetAttackSkillScore](skill).Number;
			}
			else
			{
				funcGetAttackSkillScore = base.GetAttackSkillScore;
			}
			if (evaluateFuncTable.ContainsKey(FunctionName.GetHealSkillScore))
			{
				funcGetHealSkillScore = skill => (float)evaluateFuncTable[FunctionName.GetHealSkillScore](skill).Number;
			}
			else
			{
				funcGetHealSkillScore = base.GetHealSkillScore;
			}
			#endregion 
		}

		#region 覆寫
		public override AIStatus GetStatus(IEnumerable<IBattleComponent> enemys, IEnumerable<IBattleComponent> allys)
		{
			try
			{
				// Any exception from the script or from the base fallback is logged, and the unit
				// rests.
				return funcGetStatus.Invoke(enemys, allys);
			}
			catch (Exception e)
			{
				Logger.LogError(e);
				return AIStatus.Rest;
			}
		}
		protected override float GetAttackScore(IBattleComponent enemy)
		{
			try
			{
				return funcGetAttackScore.Invoke(enemy);
			}
			catch (Exception e)
			{
				Logger.LogError(e);
				return 0;
			}
		}
		protected override float GetHealScore(IBattleComponent target)
		{
			try
			{
				return funcGetHealScore.Invoke(target);
			}
			catch (Exception e)
			{
				Logger.LogError(e);
				return 0;
			}
		}

		public override float GetAttackSkillScore(ISkillNode skill)
		{
			try
			{
				return funcGetAttackSkillScore.Invoke(skill);
			}
			catch(Exception e)
			{
				Logger.LogError(e);
				return 0;
			}
		}
		public override float GetHealSkillScore(ISkillNode skill)
		{
			try
			{
				return funcGetHealSkillScore.Invoke(skill);
			}
			catch(Exception e)
			{
				Logger.LogError(e);
				return 0;
			}
		}
		#endregion 

		#region 呼叫lua腳本中的戰鬥事件
		public override void OnEvent(BattleEventType eventType, params object[] args)
		{
			if (funcTable.ContainsKey(eventType))
			{
				// Only events whose name the script defined as a global function are dispatched.
				// Others are ignored, and script errors here are not caught.
				funcTable[eventType](args);
			}
		}
		#endregion
	}
}
