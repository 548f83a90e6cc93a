/*
 * Shows a screen-space prompt above the targeted entity. Show(entity, difficulty) caches the
 * entity's target, character data and NPC object components, then SetTarget rebuilds the prompt
 * nodes: the target's first action, plus Steal and, at Normal difficulty or higher, Ambush for a
 * living NPC whose creature type lies outside the Human range. Node labels come from the current
 * input device's key mapping and the string table. While a target is set, Update projects its top
 * point through the main camera each frame, and Hide clears the target to stop this.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.Features;
using Fenratro.Utility;
using Fenratro.Resource;

namespace Fenratro.UI
{
	public class UITargetEntity : UIForm
	{
		[SerializeField]
		private Text entityNameText;
		[SerializeField]
		private WgTargetEntityNode nodePrefab;
		[SerializeField]
		private Transform nodeParent;
		[SerializeField]
		private Sprite stealSprite;
		[SerializeField]
		private Sprite ambushSprite;

		private System.Collections.Generic.List<WgTargetEntityNode> nodeList;
		/// <summary>
		/// SetTween places nodes at offsets from this point; at zero they are arranged around the
		/// panel's own origin.
		/// </summary>
		private Vector3 centerPosition = Vector3.zero;

		/// <summary>
		/// Both mappings are read once in Awake; GetKeyCodeName picks one on each call from
		/// whichever input is current.
		/// </summary>
		private System.Collections.Generic.List<InputEventArgs> keyboardMapping, joystickMapping;

		private StringTableController StringTable;
		
		private ITargetEntity target;

		private CharacterData charData;
		private NpcObjectComponent objComponent;
		private GameDifficulty gameDifficulty;

		//骨架的高度
		private float height;

		protected override void Awake()
		{
			base.Awake();
			StringTable = new StringTableController();
			keyboardMapping = Game.Input.GetMapping<KeyboardControl>();
			joystickMapping = Game.Input.GetMapping<JoystickControl>();
		}

		/// <summary>
		/// The base form opens only when a target is set; otherwise Hide runs, which also clears
		/// the cached data.
		/// </summary>
		public override void Show()
		{
			if (target != null)
			{
				base.Show();
			}
			else
			{
				Hide();
			}
		}

		public void Show(Artemis.Entity entity, GameDifficulty difficulty)
		{
			// The components are cached before SetTarget because it reads them, and Show comes
			// last so the form opens only with a target in place.
			target = entity.GetComponent<TargetComponent>();
			charData = entity.GetComponent<CharacterData>();
			objComponent = entity.GetComponent<NpcObjectComponent>();
			gameDifficulty = difficulty;
			SetTarget();
			Show();
		}

		public override void Hide()
		{
			target = null;
			charData = null;
			base.Hide();
		}

		private void Update()
		{
			//更新目标位置
			if (target != null)
			{
				SetPosition();
			}
		}

		public void ExecuteAction()
		{
			// Runs only the first action, the same one whose node SetTarget builds; target must be
			// set.
			if (target.ActionList.HasData())
			{
				target.ActionList.First().Value.Action?.Invoke();
			}
		}

		private void SetTarget()
		{
			if (entityNameText != null)
			{
				entityNameText.text = target.Name;
			}

			if (nodeList == null)
			{
				nodeList = new System.Collections.Generic.List<WgTargetEntityNode>();
			}

			// Old nodes are destroyed and the list is cleared so that repeated Show calls do not
			// stack nodes.
			if (nodeList.HasData())
			{
				nodeList.ForEach(n =>
				{
					Destroy(n.gameObject);
				});
				nodeList.Clear();
			}

			if (target.ActionList.HasData())
			{
				WgTargetEntityNode node = Instantiate(nodePrefab, nodeParent,false);
				ITargetAction action = target.ActionList.First().Value;
				string keyCodeName = GetKeyCodeName(action.DefaultKey);
				node.SetNode(keyCodeName, action.Name,action.Icon);
				nodeList.Add(node);
			}

			//生成見敵戰 還有 偷竊的按鈕
			if (charData != null)
			{
				// Steal and Ambush need an NPC that is not dead.
				if (objComponent?.Npc != null)
				{
					var npc = objComponent.Npc;
					var creatureType = charData.CreatureType;
					if (npc.CurrentStatus != NpcStatus.Dead)
					{
						//不在指定range
						if (creatureType < CreatureType.Human || creatureType > CreatureType.Human_ShenWangShan)
						{
							//Steal
							WgTargetEntityNode node = Instantiate(nodePrefab, nodeParent,false);
							// Each node gets two labels: the bound key's display name and the
							// key's description text.
							string keyCodeName = GetKeyCodeName(Key.Steal);
							string keyName = GetKeyName(Key.Steal);
							node.SetNode(keyCodeName, keyName, stealSprite);
							nodeList.Add(node);

							//Ambush
							if (gameDifficulty >= GameDifficulty.Normal && npc.Flag.ContainsKey("f_TodayDontAmbush")
								&& npc.Flag["f_TodayDontAmbush"] == 0)
							{
								// Ambush also needs the NPC flag f_TodayDontAmbush to exist and
								// equal 0; a missing flag hides the node.
								WgTargetEntityNode ambushNode = Instantiate(nodePrefab, nodeParent,false);
								string ambushKeyCodeName = GetKeyCodeName(Key.Ambush);
								string ambushKeyName = GetKeyName(Key.Ambush);
								ambushNode.SetNode(ambushKeyCodeName, ambushKeyName, ambushSprite);
								nodeList.Add(ambushNode);
							}
						}
					}
				}
			}

			height = target.Height;
			// The panel is positioned before the tween starts, so the nodes slide out from the
			// correct screen spot.
			SetPosition();

			SetTween();
		}

		/// <summary>
		/// Layout by count: one node is centred; two sit at x -60 and +60; three put one 60 above
		/// and two at x ±80; four form an arc at (-80,0), (-30,50), (30,50), (80,0). With two nodes
		/// the first slides to (-60,0,0). Nodes beyond the fourth are not moved.
		/// </summary>
		private void SetTween()
		{
			if (!nodeList.HasData()) return;

			int num = nodeList.Count;

			if (num == 1)
			{
				nodeList[0].SlideTo(centerPosition);
				return;
			}

			if (num == 2)
			{
				nodeList[0].SlideTo(centerPosition + new Vector3(-60, 0));
				nodeList[1].SlideTo(centerPosition + new Vector3(60, 0));
				return;
			}

			if (num == 3)
			{
				nodeList[0].SlideTo(centerPosition + new Vector3(0, 60));
				nodeList[1].SlideTo(centerPosition + new Vector3(-80, 0));
				nodeList[2].SlideTo(centerPosition + new Vector3(80, 0));
				return;
			}

			nodeList[0].SlideTo(centerPosition + new Vector3(-80, 0));
			nodeList[1].SlideTo(centerPosition + new Vector3(-30, 50));
			nodeList[2].SlideTo(centerPosition + new Vector3(30, 50));
			nodeList[3].SlideTo(centerPosition + new Vector3(80, 0));
		}

		public void OnEntityClose(bool isClose)
		{
			// Does nothing before any node has been built; otherwise every node gets the same
			// flag.
			if (!nodeList.HasData()) return;
			foreach (WgTargetEntityNode node in nodeList)
			{
				node.OnEntityClose(isClose);
			}
		}

		/// <summary>
		/// Looks up "KeyDesc_" plus the enum name, for example "KeyDesc_Steal", and falls back to
		/// the enum name when the entry is empty.
		/// </summary>
		private string GetKeyName(Key key)
		{
			string text = StringTable[$"KeyDesc_{key}"];
			if (text.IsNullOrEmpty())
			{
				text = key.ToString();
			}
			return text;
		}

		private string GetKeyCodeName(Key key)
		{
			System.Collections.Generic.List<InputEventArgs> mapping;

			IInputHandler input = Game.Input.CurrentInput;
			if (input is JoystickControl)
			{
				mapping = joystickMapping;
			}
			else
			{
				mapping = keyboardMapping;
			}
			// The action's key is matched in the active mapping, and its KeyCode gives the
			// string-table key "KeyName_" plus the code name, which is also the fallback text.
			KeyCode keyCode = mapping.Find((InputEventArgs k) => k.Key == key).KeyCode;
			string text = StringTable[$"KeyName_{keyCode}"];
			if (text.IsNullOrEmpty())
			{
				text = keyCode.ToString();
			}
			return text;
		}

		private void SetPosition()
		{
			// A negative z means the point lies behind the camera, where its x and y would be
			// mirrored, so the panel is hidden by alpha and not moved.
			Vector3 position = Camera.main.WorldToScreenPoint(target.TopPoint);
			if (position.z < 0)
			{
				//背面目标看不到
				if (GetComponent<CanvasGroup>() != null)
				{
					GetComponent<CanvasGroup>().alpha = 0;
				}
				return;
			}

			transform.position = position;
			if (GetComponent<CanvasGroup>() != null)
			{
				GetComponent<CanvasGroup>().alpha = 1;
			}
		}
	}
}
