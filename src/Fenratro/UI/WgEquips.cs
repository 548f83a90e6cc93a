/*
 * Labels each equipment slot under cellPareant with a localized column title when the block
 * starts.
 */
using Fenratro.Data;
using Fenratro.Utility;
using Artemis;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
	public class WgEquips : UIBlock
	{
		[SerializeField]
		private Transform cellPareant;

		private StringTableController stringTable;

		protected override void Awake()
		{
			base.Awake();
			// Created in Awake so that it is ready when Start reads the titles.
			stringTable = new StringTableController();
		}

		protected override void Start()
		{
			base.Start();
			// Inactive children are included. The slot at position i gets key
			// UITeamEquipColumn{i}, so the third slot reads UITeamEquipColumn2, and a null lookup
			// becomes an empty string.
			var cells = cellPareant.GetComponentsInChildren<WgEquip>(true).ToList();
			for (var i = 0; i < cells.Count; i++)
			{
				cells[i].GetComponentInChildren<Text>().text = stringTable[$"UITeamEquipColumn{i}"] ?? string.Empty;
			}
		}
	}
}
