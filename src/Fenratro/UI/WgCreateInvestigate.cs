/*
 * Runs a paged questionnaire. CreateCell builds question cells under questPanel and seeds each
 * answer to 0 in result, keyed by question id. Start then shows the first cell and hides the rest.
 * A cell's choice is stored in result, and OnNextClick fades the current cell out, waits a second
 * and fades the next one in. Once questionIndex reaches the page count, result goes to
 * onQuestionFinished. Input is blocked by showing emptyBlock and pushing emptyController, and
 * released when a fade-in completes or the questionnaire ends.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Fenratro;
using Fenratro.Data;
using Fenratro.Utility;
using Fenratro.Controller;
using System.Collections.Generic;

namespace Fenratro.UI
{
	public class WgCreateInvestigate : UIBlock
	{
		[SerializeField] Text titleText;
		[SerializeField] Transform questPanel;
		[SerializeField] WgCreateQuestionCell questCellPrefab;

		EmptyController emptyController;
		StringTableController StringTable;
		public System.Action<string, System.Action<bool>> showDialog;
		public System.Action<Dictionary<string, int>> onQuestionFinished;

		List<WgCreateQuestionCell> cells;
		Dictionary<string, int> result;

		[DisplayName("一頁有幾題")]
		[SerializeField] int countPerPage = 1;

		int questionIndex;

		[SerializeField] GameObject emptyBlock;

		#region Function

		protected override void Awake()
		{
			base.Awake();
			StringTable = new StringTableController();
			emptyController = new EmptyController();
			result = new Dictionary<string, int>();
			cells = new List<WgCreateQuestionCell>();
		}

		protected override void Start()
		{
			base.Start();
			titleText.text = StringTable["UICreateInvestigateTitle"];
			Initialize();
		}

		public override void Show()
		{
			base.Show();
			// Starts at zero scale and grows to full size over half a second.
			this.transform.localScale = Vector3.zero;
			this.transform.DOScale(1, 0.5f);
		}

		public void CreateCell(string no, Fenratro.Data.CreatePlayerQuestionItem question, List<Fenratro.Data.CreatePlayerQuestionItem> selections, int defaultIndex)
		{
			var wgCell = Instantiate(questCellPrefab, questPanel);
			var selectionList = selections.Select(x => x.QuestionText).ToList();

			wgCell.SetCell(no, question.QuestionText, selectionList);
			wgCell.DefaultSelectionIndex = defaultIndex;
			wgCell.onSelectionClick = (idx) => {
				result[question.Id] = idx;
				OnNextClick();
			};
			wgCell.blockInput = () =>
			{
				emptyBlock.SetActive(true);
				Game.Input.Push(emptyController);
			};
			cells.Add(wgCell);
			// Dictionary.Add throws if two questions share an Id, so question ids must be unique.
			this.result.Add(question.Id, 0);
		}
		#endregion

		#region Private Function
		private void Initialize() 
		{		
			questionIndex = 1;
			// Replaces the list built by CreateCell with the panel's children, inactive ones
			// included, so cell order follows hierarchy order.
			cells = questPanel.GetComponentsInChildren<WgCreateQuestionCell>(true).ToList();
			QuestionFadeIn(cells[questionIndex-1]);
			// The bound is the answer count, so the panel must hold at least as many cells as
			// there are questions.
			for (int i = questionIndex; i < result.Count; i++)
			{
				cells[i].gameObject.SetActive(false);
			}
			InputSelectable.ResetInputNavations();
		}
		private void OnNextClick()
		{
			StartCoroutine(SwitchPages());
			IEnumerator SwitchPages()
			{
				// Integer division: 5 questions at 1 per page give max 5, so the answer on the
				// fifth cell finishes. With 2 per page, 5 / 2 gives 2.
				int max = result.Count / countPerPage;
				if (questionIndex == max)
				{					
					emptyBlock.SetActive(false);
					Game.Input.Pop(emptyController);
					onQuestionFinished?.Invoke(result);
				}
				else
				{
					QuestionFadeOut(cells[questionIndex - 1]);
					yield return new WaitForSeconds(1.0f);
					QuestionFadeIn(cells[questionIndex]);
					questionIndex++;
					InputSelectable.ResetInputNavations();
					// Runs after the one-second wait, by which time the half-second fade-out has
					// already deactivated the outgoing cell.
					if (CheckCountPerPage())
					{
						emptyBlock.SetActive(true);
						Game.Input.Push(emptyController);
						// Releases the input block one second later, independent of the fade-in's
						// own release.
						new Timer(1f, () => {
							emptyBlock.SetActive(false);
							Game.Input.Pop(emptyController);
						}).Start();
						questionIndex--;
						questPanel.GetComponentsInChildren<WgCreateQuestionCell>(true).ToList().ForEach((cell) => { cell.gameObject.SetActive(false); });
						QuestionFadeIn(cells[questionIndex - 1]);
					}
				}
			}
		}

		private bool CheckCountPerPage()
		{
			// Without includeInactive, only active cells are counted.
			int total = questPanel.GetComponentsInChildren<WgCreateQuestionCell>().ToList().Count;
			return total > countPerPage;
						
		}
		#endregion

		private void QuestionFadeIn(WgCreateQuestionCell cell)
		{
			cell.GetComponent<CanvasGroup>().alpha = 0;
			cell.gameObject.SetActive(true);
			Sequence seq = DOTween.Sequence();
			// Marks the default choice and releases input once the cell is fully visible.
			seq.SetAutoKill(true).OnComplete(() => { 
				cell.SetSelect(cell.DefaultSelectionIndex);
				emptyBlock.SetActive(false);
				Game.Input.Pop(emptyController);
			});
			var t1 = DOTween.To(() => cell.GetComponent<CanvasGroup>().alpha, t => cell.GetComponent<CanvasGroup>().alpha = t, 1, 0.5f);
			seq.Append(t1);
			seq.Play();
		}

		private void QuestionFadeOut(WgCreateQuestionCell cell)
		{
			Sequence seq = DOTween.Sequence();
			seq.SetAutoKill(true).OnComplete(() => { cell.gameObject.SetActive(false); });
			var t1 = DOTween.To(() => cell.GetComponent<CanvasGroup>().alpha, t => cell.GetComponent<CanvasGroup>().alpha = t, 0, 0.5f);
			seq.Append(t1);
			seq.Play();
		}

		public void ResetAnswers()
		{
			// Iterates a copy of the keys because the dictionary's values are written inside the
			// loop.
			foreach (string key in result.Keys.ToList())
			{
				result[key] = 0;
			}
			Initialize();			
		}
	}
}
