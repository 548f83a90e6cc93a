/*
 * Gathers the map screen's data when constructed: visited areas that are not hidden on the big
 * map, and the player's available teleporters. Both lists are snapshots taken at that moment, and
 * the name lookups search only these snapshots. The class also resolves quest details for a
 * clicked map icon, moves the player through teleporters found by name, fills icon sprite tables
 * and passes the tagged position straight through to PlayData.
 */
using System;
using System.Collections.Generic;
using Fenratro;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.UI;
using UnityEngine;

public class MapController
{
	Fenratro.Controller.InputManager input;

	public MapController()
	{
		input = Game.Input;

		foreach (var area in Game.Data.Get<AreaItem>())
		{
			// An area is listed only if it is shown on the big map and the blackboard marks it
			// visited.
			if (!area.Value.IsHideInBigMap && IsAreaVisited(area.Key))
			{
				areaList.Add(area.Value);
			}
		}

		// Adds one TeleporterItem per ID, in the order of AvailableTeleporters.
		foreach (var teleporterId in Game.PlayData.AvailableTeleporters)
		{
			TeleporterItem teleporter = Game.Data.Get<TeleporterItem>(teleporterId);
			teleporterList.Add(teleporter);
		}
	}
		
	private List<AreaItem> areaList = new List<AreaItem>();
	public List<AreaItem> GetAreas
	{
		get { return areaList; }
	}
	private List<TeleporterItem> teleporterList = new List<TeleporterItem>();
	public List<TeleporterItem> GetTeleporters
	{
		get { return teleporterList; }
	}
	private List<IMapIcon> icons = new List<IMapIcon>();

	private bool IsAreaVisited(string areaId)
	{
		// For example, area "A1" reads the entry "Area_A1", and only the exact value 1 counts as
		// visited.
		string str = $"Area_{areaId}";
		return Game.Blackboard.GetEntry<int>(str) == 1;
	}

	public void SetIconSprite(Sprite iconDefaultSprite, MappingIconSprite[] sprites, Dictionary<QuestMapIconType, Sprite> iconSprites)
	{
		// Uses Dictionary.Add, so the caller's dictionary must not already hold any of these
		// types. Every type first gets the default sprite, and then the configured sprites
		// override it, with later array entries winning.
		foreach (QuestMapIconType resultType in System.Enum.GetValues(typeof(QuestMapIconType)))
		{
			iconSprites.Add(resultType, iconDefaultSprite);
		}
		if (sprites != null)
		{
			foreach(var iconSprite in sprites)
			{
				iconSprites[iconSprite.type] = iconSprite.sprite;
			}
		}
	}

	/// <summary>
	/// Matches the icon's name text against top-level quests and their sub-quests. A sub-quest
	/// match still fills in the parent quest's name and description. With no match, an empty
	/// QuestItem is returned.
	/// </summary>
	public QuestItem GetMainIconInfo(WgMapIcon info, IMapInfo mapInfo)
	{
		QuestItem questItem = new QuestItem();
		string nowQuestName = info.NameText.text;
		foreach (var quest in mapInfo.Quests)
		{
			if (quest.Name == nowQuestName)
			{
				questItem.Name = quest.Name;
				questItem.Desc = quest.Desc;
				questItem.SideQuests = quest.GetSubQuests();
				break;
			}
			
			var tempSubItem = quest.GetSubQuests();
			if(tempSubItem != null)
			{
				foreach (var item in tempSubItem)
				{
					if (item.Name == nowQuestName)
					{
						questItem.Name = quest.Name;
						questItem.Desc = quest.Desc;
						questItem.SideQuests = tempSubItem;
						break;
					}
				}
			}
		}
		return questItem;
	}

	public InputType GetNowInputType()
	{
		return input.CurrentInput.InputType;
	}

	public void Transfer(string locationName)
	{
		// Searches all teleporter data, not just teleporterList, and moves to the first teleporter
		// whose name matches.
		foreach (var teleporter in Game.Data.Get<TeleporterItem>())
		{
			if (teleporter.Value.Name == locationName)
			{
				teleporter.Value.MoveHere();
				break;
			}
		}
	}

	public void TransferTo(string locationName)
	{
		foreach (var teleporter in Game.Data.Get<TeleporterItem>())
		{
			if (teleporter.Value.Name == locationName)
			{
				TeleporterItem target = teleporter.Value;
				// An unavailable target is marked available only for the MoveHere call and then
				// reset, so the player moves there without it staying unlocked.
				if (!target.isAvailable)
				{
					target.isAvailable = true;
					target.MoveHere();
					target.isAvailable = false;
					return;
				}
				target.MoveHere();
				break;
			}
		}
	}

	public string GetAreaId(string name)
	{
		// Searches only the snapshot taken in the constructor.
		return areaList.Find(x => x.Name.Equals(name)).Id;
	}

	public string GetTeleporterId(string name) 
	{
		return teleporterList.Find(x => x.Name.Equals(name)).Id;
	}

	public Vector3 TaggedPosition
	{
		// Reads and writes PlayData directly, so changes made here and elsewhere are shared.
		get { return Game.PlayData.TaggedPosition; }
		set { Game.PlayData.TaggedPosition = value; }
	}
}
