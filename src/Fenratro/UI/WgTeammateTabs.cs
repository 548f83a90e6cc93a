/*
 * A tab strip of teammate character tags that passes selection and removal on to a
 * TeammatesController. Assigning Controller moves the subscriptions: handlers are detached from
 * the old controller and the tab events, then attached to the new one. The controller sends the
 * teammate list back through UpdateTeammateTagView. Selecting a tab moves the highlight from the
 * previous index to the new one and shifts the scroll view.
 */
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI
{
	public class WgTeammateTabs : UITabs, IView<ITeammate>
	{
		[SerializeField]
		private UnityEngine.UI.ScrollRect scrollRect;

		List<WgCharacterTag> characterTags = new List<WgCharacterTag>();

		TeammatesController controller;
		public Controller<ITeammate> Controller
		{
			get => controller;
			set
			{
				if (controller != null)
				{
					controller.UpdateTeammateTagView -= UpdateTeammateTagView;
					controller.UpdateTeammateTag -= UpdateTeammateTag;
					ConfrimDownEvent -= OnTabChanged;
					CancelDownEvent -= RemoveTeammate;
					// Assigning null only removes the old subscriptions.
					if (value == null) return;
				}

				controller = value as TeammatesController;

				controller.UpdateTeammateTagView += UpdateTeammateTagView;
				controller.UpdateTeammateTag += UpdateTeammateTag;
				ConfrimDownEvent += OnTabChanged;
				CancelDownEvent += RemoveTeammate;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// Tags are matched to tabs by child order, so index i in both lists refers to the same
			// teammate.
			characterTags = GetComponentsInChildren<WgCharacterTag>().ToList();
		}

		/// <summary>
		/// Start is overridden with an empty body, so the base Start does not run.
		/// </summary>
		protected override void Start()
		{
			
		}

		protected override void OnDestroy()
		{
			if (controller != null)
			{
				controller.UpdateTeammateTagView -= UpdateTeammateTagView;
				controller.UpdateTeammateTag -= UpdateTeammateTag;
				ConfrimDownEvent -= OnTabChanged;
				CancelDownEvent -= RemoveTeammate;
			}
		}

		private void OnTabChanged(int index)
		{
			var previous = controller.TeammateTagIndex;
			// Indices are bounds-checked first, so an index beyond the tag list skips the
			// highlight change.
			if (characterTags.Count > previous)
			{
				var tag = characterTags[previous];
				if (tag != null)
				{
					tag.ShowClickedImage(false);
				}
			}

			controller.TeammateTagIndex = index;

			if (characterTags.Count > index)
			{
				var tag = characterTags[index];
				if (tag != null)
				{
					tag.ShowClickedImage(true);
				}
			}

			// Tabs past index 3 shift the normalized scroll position one unit toward the bottom,
			// tabs 0 and 1 shift it toward the top, and tabs 2 and 3 leave it alone.
			if (index > 3)
				scrollRect.normalizedPosition += Vector2.down;

			else if (index < 2)
				scrollRect.normalizedPosition += Vector2.up;
		}

		public void UpdateView(ITeammate model)
		{
			controller.UpdateView();
		}

		private void UpdateTeammateTagView(List<ICharacter> teammates)
		{
			// Tabs beyond the teammate count are hidden. With six tabs and four teammates, tabs 4
			// and 5 are deactivated.
			for (var i = 0; i < Tabs.Count; i++)
			{
				if (i >= teammates.Count)
				{
					Tabs[i].gameObject.SetActive(false);
				}
				else
				{
					Tabs[i].gameObject.SetActive(true);
					UpdateTeammateTag(i, teammates[i]);
				}
			}
		}

		private void UpdateTeammateTag(int index, ICharacter character)
		{
			characterTags[index].SetData(character);
		}

		private void RemoveTeammate(int index)
		{
			controller.RemoveTeammate(index);
			controller.ConfrimTeammate = null;
			// The confirm callback is replaced, so the next confirmation selects the tab before
			// the removed one. For index 0, that is -1.
			controller.ConfrimTeammate += () => ConfrimDown(index - 1);
		}

		public void ShowCharacterNewPointHint(int index, bool show)
		{
			characterTags[index].ShowNewPointHint(show);
		}
	}
}
