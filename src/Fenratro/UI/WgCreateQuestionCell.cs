/*
 * Shows one questionnaire question. SetCell writes the number and text and creates one button per
 * choice, each tied to its zero-based position. Clicking a choice marks it answered, moves the
 * hand marker beside it and calls blockInput. After a one-second timer it hides the markers and
 * reports the index through onSelectionClick. Focusing a button slides an underline in beneath it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Fenratro.Utility;

namespace Fenratro.UI
{
	public class WgCreateQuestionCell : UIWidget
	{
		[SerializeField] Text questionNo;
		[SerializeField] Text questionText;
		[SerializeField] Transform selectionParent;
		[SerializeField] WgButton selectionPrefab;
		[SerializeField] Image underLine;
		[SerializeField] Image handImage;

		public System.Action<int> onSelectionClick;
		public System.Action blockInput;
		bool isAnswered;
		List<WgButton> buttons = new List<WgButton>();
		int defSelectIndex;
		public bool IsAnswered{
			get {
				return isAnswered;
			}
			private set { 
				isAnswered = value;
			}
		}

		public int DefaultSelectionIndex
		{
			get
			{
				return defSelectIndex;
			}
			set
			{
				defSelectIndex = value;
			}
		}

		public void SetCell(string no, string name, List<string> selections)
		{
			questionNo.text = no;
			questionText.text = name;
			int count = 0;
			foreach (string item in selections)
			{
				CreateSelections(item, count);
				count++;
			}
		}

		void CreateSelections(string text, int idx)
		{
			// Passing true keeps the prefab's world position when it is parented under
			// selectionParent.
			var cell = Instantiate(selectionPrefab, selectionParent, true);
			cell.GetComponentInChildren<Text>().text = text;
			cell.gameObject.SetActive(true);
			cell.Confrim.DownEvent.AddListener(() => OnSelectionClick(idx));
			int localIdx = idx;
			cell.SelectEvent.AddListener(() => OnSelectionSelect(cell.transform, localIdx));
			cell.DeselectEvent.AddListener(() => OnSelectionDeselect());
			buttons.Add(cell);
		}

		void OnSelectionClick(int idx)
		{
			isAnswered = true;			
			SetSelect(idx);
			blockInput?.Invoke();			
			new Timer(1f, ()=> {
				handImage.gameObject.SetActive(false);
				underLine.gameObject.SetActive(false);
				onSelectionClick?.Invoke(idx);
			}).Start();
		}

		void OnSelectionSelect(Transform transform, int idx)
		{			
			underLine.transform.localScale = new Vector3(0, 1, 0);
			// The underline sits at a fixed world offset left of and below the focused button,
			// then scales in over half a second.
			underLine.transform.position = transform.position - new Vector3(275, 12, 0);
			underLine.gameObject.SetActive(true);
			underLine.transform.DOScale(1f, 0.5f);		
		}
		void OnSelectionDeselect()
		{
			underLine.gameObject.SetActive(false);
		}

		public void SetSelect(int idx)
		{			
			// Indexing throws if idx is outside the choices created by SetCell.
			var button = buttons[idx];
			if (button != null)
			{
				var trans = button.gameObject.transform;
				// Only the vertical position follows the button; the hand keeps its horizontal
				// position.
				handImage.transform.position = new Vector3(handImage.transform.position.x, trans.position.y, 0);
				handImage.gameObject.SetActive(true);
			}
		}
	}
}
