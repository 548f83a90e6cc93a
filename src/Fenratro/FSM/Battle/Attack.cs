/*
 * Runs the battle step where a skill's target point is picked. A mouse-driven base state raycasts
 * the cursor into the world, clamps the hit to a configured radius, moves an indicator and the
 * camera, and reports changed, hit and lost points to subclasses. Attack builds on it: it maps
 * each skill's selector type to a projector indicator, highlights the units that selector
 * collects, and on confirm creates an attack event and sends ATTACK. OnEnable reads currentSkill,
 * so on a player's turn a skill has to be set through ChangeSkill before the state is entered,
 * while AI turns attack the AI's decision position at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using BehaviourMachine;

using DG.Tweening;

using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Fenratro.FSM.Battle
{
	/// <summary>
	/// Base for battle states steered by a screen point. Input arrives through UpdatePoint and
	/// OnKeyDown, and subclasses react through OnAction and the raycast change, hit and lost hooks.
	/// </summary>
	public abstract class MouseInteractiveState : BattleStateMachine.BattleState, IControllable
	{
		[SerializeField]
		protected GameObject indicator;

		[SerializeField]
		protected LayerMask mask;

		[SerializeField]
		protected LayerMask waterMask;

		[SerializeField]
		protected LayerMask npcMask;

		[SerializeField]
		protected float raycastDistance = 40;

		/// <summary>
		/// Largest distance the indicator may sit from the current unit; UpdatePoint clamps the
		/// offset to it.
		/// </summary>
		protected float range;

		/// <summary>
		/// Last hit, kept between calls. isRaycastHit records whether the cursor was on valid
		/// ground, so the hit and lost hooks fire once per change rather than every frame.
		/// </summary>
		private RaycastHit hit;
		private bool isRaycastHit = false;

		protected abstract void OnAction(RaycastHit point);

		protected override void OnEnable()
		{
			IndicatortActive(true);
		}

		protected virtual void IndicatortActive(bool active)
		{
			indicator.SetActive(active);
		}

		protected override void OnDisable()
		{
			IndicatortActive(false);
			// Detaches this state from the UI, undoing the Enter(this) that Attack makes on
			// enabling.
			fsm.ui.Enter(null);
		}

		public void UpdatePoint(Vector2 point, bool onEdge, bool confimKeyDown = false)
		{
			bool raycast = Physics.Raycast(Camera.main.ScreenPointToRay(point), out hit, raycastDistance, mask, QueryTriggerInteraction.Ignore);
			if (raycast)
			{
				// Turns the layer index into a bit, so equality matches only when waterMask holds
				// exactly that one layer: layer 4 gives 16, which does not equal a mask of layers
				// 4 and 5 (48).
				int touchLayerId = 1 << hit.collider.gameObject.layer;
				if (touchLayerId == (int)waterMask)
				{
					raycast = false;
				}
			}
			if (raycast)
			{
				BattleUnit unit = fsm.Controller.Current;
				
				Vector3 disBetween = hit.point - fsm.Config.Position;
				// A radius of zero or less means no limit. With radius 5 and a hit 8 away, the
				// offset is cut to length 5, its height set to the unit's level, and the ground is
				// found again by casting down from capsule height.
				if (disBetween.magnitude > fsm.Config.Radius && fsm.Config.Radius > 0)
				{
					disBetween = Vector3.ClampMagnitude(disBetween, fsm.Config.Radius);
					disBetween.y = unit.Position.y - fsm.Config.Position.y;
					raycast = Physics.Raycast(fsm.Config.Position + disBetween + Vector3.up * GameConfig.NpcCapsuleHeight, Vector3.down, out hit, 20, mask, QueryTriggerInteraction.Ignore);
				}
				
				if (!indicator.activeSelf)
				{
					IndicatortActive(true);
				}

				// The velocity starts at zero on each call, so every SmoothDamp step begins from
				// rest.
				Vector3 vel = Vector3.zero;
				if (onEdge)
				{
					float smooth = 0.3f;
					// Smoothing time is 4% of the camera-to-point distance, at least 0.1: 10 units
					// away gives 0.4, 1 unit gives 0.1.
					smooth = Mathf.Max(Vector3.Distance(fsm.cameraTarget.transform.position, hit.point) * 0.04f, 0.1f);
					fsm.cameraTarget.transform.position = Vector3.SmoothDamp(fsm.cameraTarget.transform.position, hit.point, ref vel, smooth);
				}

				Vector3 v = hit.point - unit.Object.transform.position;
				v = Vector3.ClampMagnitude(v, range);

				indicator.transform.position = unit.Object.transform.position + v;

				// Subclasses see every new point first; the action fires only when the call
				// carries a confirm press.
				OnRaycastChange(hit.point);
				if (confimKeyDown)
				{
					OnAction(hit);
				}

				if (!isRaycastHit)
				{
					OnRaycastHit();
					isRaycastHit = true;
				}
			}
			else
			{
				if (indicator.activeSelf)
				{
					IndicatortActive(false);
				}

				if(isRaycastHit)
				{
					OnRaycastLost();
					isRaycastHit = false;
				}
			}
		}

		protected virtual void Update()
		{
			// While the pointer is over a UI element, the point counts as lost so world highlights
			// go away.
			if (EventSystem.current.IsPointerOverGameObject())
			{
				if (isRaycastHit)
				{
					OnRaycastLost();
					isRaycastHit = false;
				}
			}
		}

		protected virtual void OnRaycastChange(Vector3 point)
		{

		}

		/// <summary>
		/// Attack passes -1 as the cost.
		/// </summary>
		protected virtual void UpdateUnitDistance(Vector3 point, int cost)
		{
			fsm.Controller.PointUnitDistance(point, cost);
		}

		protected virtual void OnRaycastHit()
		{

		}

		protected virtual void OnRaycastLost()
		{

		}

		public virtual void OnKeyUp(InputEventArgs e)
		{
		}

		public virtual void OnKeyDown(InputEventArgs e)
		{
			if (e.Key == Key.ScreenShot)
			{
				// Builds the path beside the data folder with the counter padded to four digits (7
				// becomes "0007"), then the loop skips numbers already taken.
				string path = Path.GetDirectoryName(Application.dataPath) + "/" + string.Format(GameConfig.ScreenShotPath, GameConfig.ScreenShotCount.ToString("0000"));
				var dir = Path.GetDirectoryName(path);
				if (!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}

				while (File.Exists(path))
				{
					GameConfig.ScreenShotCount++;
					path = Path.GetDirectoryName(Application.dataPath) + "/" + string.Format(GameConfig.ScreenShotPath, GameConfig.ScreenShotCount.ToString("0000"));
				}
				ScreenCapture.CaptureScreenshot(path);
				// Advances past the number just used, so the next capture gets a new file.
				GameConfig.ScreenShotCount++;
			}
			if (e.Key == Key.Confrim || e.Key == Key.MouseLeft)
			{
				// Raycasts again at the UI cursor with the confirm flag, so OnAction gets a fresh
				// hit.
				UpdatePoint(fsm.ui.CursorPos, false, true);
			}
			else if (e.Key == Key.MouseMiddle ||
					 e.Key == Key.RightAnalogPress)
			{
				RestCamera();
			}
			else if ((int)e.Key >= (int)Key.SkillShortcut1 && (int)e.Key <= (int)Key.SkillShortcut7)
			{
				// Turns shortcuts 1 to 7 into skill slots 0 to 6, e.g. SkillShortcut3 gives slot
				// 2.
				var value = Mathf.Clamp((int)e.Key - (int)Key.SkillShortcut1, 0, 6);
				fsm.ui.SkillOnClick(value);
			}
		}

		public void RestCamera()
		{
			fsm.cameraTarget.DOMove(fsm.Controller.Current.Position, 0.5f);
		}

		public virtual void OnKeyHeld(InputEventArgs e)
		{
		}

		public virtual void OnMove(Vector2 diretion)
		{
		}

		public virtual void OnRightStickMove(Vector2 direction)
		{
		}

		public virtual void OnMouseControl(bool isControl)
		{
		}
	}

    /// <summary>
    /// Target selection for the current unit's chosen skill, driven by cursor or gamepad on player
    /// turns and by the AI's decision position otherwise.
    /// </summary>
    public class Attack : MouseInteractiveState
    {
		[SerializeField]
		private GameObject moveProjector = default;

		[SerializeField]
		private GameObject projector = default;

		[SerializeField]
		private GameObject rectProjector = default;

		[SerializeField]
		private Material singleMaterial = default;

		[SerializeField]
		private Material circleMaterial = default;

		[SerializeField]
		private Material rectMaterial = default;

		private BattleUnit raycastUnit;

		private ISkillNode currentSkill;

		/// <summary>
		/// Maps a selector's runtime type to the projector indicator that previews it; several
		/// selectors share one instance.
		/// </summary>
		private Dictionary<Type, IIndicator> indicatorMapping;
		private IIndicator skillIndicator;

		private Vector3 debugPoint;
		/// <summary>
		/// Positions in SortUnit and in the current unit's Skills, cycled with the shoulder buttons
		/// and the d-pad.
		/// </summary>
		private int index = 0;
		private int skillIndex = 0;

		#region Indicator
		private void TestAction(bool active)
		{
			if (active)
			{
				skillIndicator.Show();
			}
			else
			{
				skillIndicator.Hide();
			}
		}
		#endregion

		private void Awake()
		{
			var circleIndicator = new Indicator(projector, circleMaterial);
			var unitIndicator = new RaycastUnitIndicator(projector, singleMaterial, raycastDistance, npcMask);
			var segmentIndicator = new SegmentIndicator(projector, circleMaterial);
			var moveIndicator = new DestinationIndicator(moveProjector, projector, circleMaterial, mask);
			var rectIndicator = new RectangleIndicator(rectProjector, rectMaterial);
			var movableCircleIndicator = new MovableCircleIndicator(projector, circleMaterial, mask);

			indicatorMapping = new Dictionary<Type, IIndicator>()
			{
				{ typeof(UnitSelector), unitIndicator},
				{ typeof(UnitAirSelector), unitIndicator},
				{ typeof(BlinkSelector), unitIndicator},
				{ typeof(MoveSelector), moveIndicator },
				{ typeof(CircleSelector), circleIndicator},
				{ typeof(RectangleSelector), rectIndicator},
				{ typeof(ChargeSelector), moveIndicator},
				{ typeof(SegmentSelector), segmentIndicator },
				{ typeof(MovableCircleSelector), movableCircleIndicator },
			};

			// A default indicator, so show and hide calls have a target before any skill is
			// chosen.
			skillIndicator = circleIndicator;
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			raycastUnit = null;
			fsm.CameraPos(fsm.Controller.Current.Position);
			fsm.Controller.Unit.ForEach(unit => unit.OnFocus());
			if (fsm.IsAI)
			{
				if (currentSkill != null)
				{
					var ai = fsm.Controller.isUseOldAI ? fsm.AI : fsm.Controller.Current.AI;
					OnAttack(ai.DecisionPosition);
				}
				else
				{
					SendEvent("FINISHED");
				}
				return;
			}

			// Skills that affect only the user fire at once at its own position, with no cursor
			// step.
			if (currentSkill.AffectedType == Affected.Myself)
			{
				OnAttack(fsm.Controller.Current.Position);
			}
			else
			{
				TestAction(true);
				fsm.ui.Enter(this);

				index = fsm.Controller.SortUnit.FindIndex(u => u == fsm.Controller.Current);
				skillIndex = fsm.Controller.Current.Skills.FindIndex(s => s.Equals(currentSkill));
			}
		}

		protected override void OnDisable()
		{
			fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
			fsm.ui.OnCancelPreview();
			TestAction(false);
			base.OnDisable();
		}

		protected override void OnRaycastChange(Vector3 point)
		{
			base.OnRaycastChange(point);
			
			// The indicator may move the point through the ref, and that moved point is what the
			// selector collects from.
			skillIndicator.Update(ref point);

			debugPoint = point;

			// Overlaps is a shared buffer; only its first count entries are valid for this call.
			BattleUnit[] targets = BattleController.Overlaps;
			int count = currentSkill.Selector.Collect(
				fsm.Controller.Current.Position,
				point,
				fsm.Controller.Unit,
				targets,
				fsm.Controller.Current.SkillRangeAdd);
			// Clears every highlight, then marks only collected units that fit the skill's
			// affected type.
			fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
			for (int i = 0; i < count; i++)
			{
				if (IsSkillTarget(targets[i]))
				{
					targets[i].OnSelecterEnter();
				}
			}

			UpdateUnitDistance(point, -1);
		}

		protected override void OnRaycastHit()
		{
			// Only player-party turns show the skill indicator.
			if (fsm.Controller.Current.UnitParty != Party.Player)
				return;
			TestAction(true);
		}

		protected override void OnRaycastLost()
		{
			TestAction(false);
			for (int i = 0; i < fsm.Controller.Unit.Count; i++)
			{
				fsm.Controller.Unit[i].OnSelecterLeave();
			}
		}

		public override void OnKeyDown(InputEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.Key == Key.Cancel ||
				e.Key == Key.MouseRight)
			{
				SendEvent(GlobalBlackboard.FINISHED);
			}
			else if (e.Key == Key.LB ||
					 e.Key == Key.RB)
			{
				int oldIndex = index;
				// Moves to the previous or next sorted unit, wrapping at both ends, then swaps the
				// highlight.
				index = SelectList(index, e.Key == Key.LB, fsm.Controller.SortUnit.Count - 1);

				if (oldIndex != index)
				{
					fsm.Controller.SortUnit[oldIndex].OnSelecterLeave();
					fsm.Controller.SortUnit[index].OnSelecterEnter();
				}

				var pos = fsm.Controller.SortUnit[index].Position;
				// After the camera reaches the unit, the cursor is moved to its screen position so
				// later raycasts start there.
				fsm.cameraTarget.DOMove(pos, 0.2f).OnComplete(() =>
				{
					var screenPoint = fsm.cameraController.Camera.WorldToScreenPoint(pos);
					fsm.ui.ResetCursorPos(screenPoint);
				});
			}
			else if (e.Key == Key.DpadLeft ||
					 e.Key == Key.DpadRight)
			{
				skillIndex = SelectList(skillIndex, e.Key == Key.DpadLeft, fsm.CurrentUnit.Skills.Count - 1);

				fsm.ui.SkillOnClick(skillIndex);
			}
		}

		/// <summary>
		/// Steps one index with wraparound over 0..maxCount: from 0 going down with maxCount 3
		/// gives 3; from 3 going up gives 0.
		/// </summary>
		private int SelectList(int currentIndex, bool sub, int maxCount)
		{
			currentIndex = sub ? currentIndex - 1 : currentIndex + 1;
			var maxIndex = maxCount;
			if (currentIndex < 0)
			{
				currentIndex = maxIndex;
			}
			if (currentIndex > maxIndex)
			{
				currentIndex = 0;
			}
			return currentIndex;
		}

		protected override void Update()
		{
			base.Update();
		}

		protected override void OnAction(RaycastHit hit)
		{
			// AI turns choose their point in OnEnable, so confirm presses are ignored.
			if (fsm.IsAI)
				return;

			var pos = hit.point;
			// Lets the indicator snap the hit to a point the skill can reach before attacking.
			skillIndicator.GetAvaliablePoint(ref pos);

			OnAttack(pos);
		}

		private void OnAttack(Vector3 position)
		{
			fsm.Controller.CreateAttackEvent(fsm.Controller.Current, position, currentSkill, needCounterAttack: true);
			SendEvent(BattleStateMachine.ATTACK);
		}

		/// <summary>
		/// Enemy skills target only enemies; any other affected type targets only non-enemies.
		/// </summary>
		private bool IsSkillTarget(BattleUnit unit)
		{
			var isEnemy = fsm.Controller.Current.IsEnemy(unit);
			if(currentSkill.AffectedType == Affected.Enemy)
			{
				return isEnemy == true;
			}
			else
			{
				return isEnemy == false;
			}
		}

		internal void ChangeSkill(ISkillNode skill)
		{
			// A cost of -1 previews the unit's whole current AP as the amount to be spent.
			if (skill.ActionPointCost == -1)
			{
				fsm.ui.OnPreviewUsePoint(fsm.Controller.Current.AP);
			}
			else
			{
				fsm.ui.OnPreviewUsePoint(skill.ActionPointCost);
			}

			currentSkill = skill;

			// Hides the previous skill's indicator before it is replaced.
			if (skillIndicator != null)
			{
				TestAction(false);
			}

			// Selector types missing from the mapping fall back to the single-unit indicator.
			if(!indicatorMapping.TryGetValue(skill.Selector.GetType(), out skillIndicator))
			{
				skillIndicator = indicatorMapping[typeof(UnitSelector)];
			}
			skillIndicator.Setup(fsm.Controller.Current, skill);
		}

		/// <summary>
		/// Marks the last point from OnRaycastChange in the editor scene view.
		/// </summary>
		void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawCube(debugPoint, Vector3.one * 0.1f);
		}
	}
}
