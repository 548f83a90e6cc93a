/*
 * Keeps a list of teammate characters, seeded from the model's CharacterData components and kept
 * in step with its add and remove events until OnClose unsubscribes. Setting TeammateTagIndex
 * selects a character, moves the ValueChanged subscription to it and pushes its skill and talent
 * point counts to the view. Removal asks for confirmation and then goes through the model; the
 * local list itself changes only in Model_ItemAdded and Model_ItemRemoved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine.EventSystems;

using Fenratro;
using Fenratro.Data;

namespace Fenratro.UI
{
    public class TeammatesController : Controller<ITeammate>
    {
        public Action<List<ICharacter>> UpdateTeammateTagView;
        public Action<int, ICharacter> UpdateTeammateTag;

        public Action<ICharacter> OnCharacterChange;
        public Action<int> OnSkillPointChanged;
        public Action<int> OnTalentPointChanged;

        public Action ConfrimTeammate;

        private ICharacter character;
        private int teammateTagIndex;
        private List<ICharacter> teammates = new List<ICharacter>();

        public TeammatesController(ITeammate model, params IView<ITeammate>[] view) : base(model, view)
        {
            foreach (var data in model.GetAllData<CharacterData>())
            {
                teammates.Add(data.Character);
            }
            model.OnTeammateAddedByEntityId += Model_ItemAdded;
            model.OnTeammateRemovedByEntityId += Model_ItemRemoved;
        }

        /// <summary>
        /// Call when the screen closes so neither the model nor the selected character keeps
        /// calling into this controller.
        /// </summary>
        public void OnClose()
        {
            Model.OnTeammateAddedByEntityId -= Model_ItemAdded;
            Model.OnTeammateRemovedByEntityId -= Model_ItemRemoved;
            if (character != null)
            {
                character.Data.ValueChanged -= Data_ValueChanged;
            }
        }

        void Model_ItemAdded(string entityId)
        {
            var data = Game.EntityManager.GetComponent<CharacterData>(entityId);
            // Entities without CharacterData are ignored.
            if (data == null)
            {
                return;
            }
            teammates.Add(data.Character);
            UpdateView();
        }

        void Model_ItemRemoved(string entityId)
        {
            var data = Game.EntityManager.GetComponent<CharacterData>(entityId);
            if (data == null)
            {
                return;
            }
            // Characters not in the list are ignored without refreshing the view.
            if (teammates.Contains(data.Character))
            {
                teammates.Remove(data.Character);
                UpdateView();
            }
        }

        public void UpdateView()
        {
            UpdateTeammateTagView?.Invoke(teammates);
        }

        public int TeammateTagIndex
        {
            get => teammateTagIndex;
            // The index must lie within teammates and the entry must be a Character, since the
            // cast result is dereferenced. The old character's handler is removed before the new
            // one is added, so value changes reach this controller only from the selected
            // teammate.
            set
            {
                teammateTagIndex = value;
                if (character != null)
                {
                    character.Data.ValueChanged -= Data_ValueChanged;
                }
                character = teammates[teammateTagIndex];
                character.Data.ValueChanged += Data_ValueChanged;
                OnCharacterChange?.Invoke(character);
                Character chara = character as Character;
                var count = chara.SkillTree.CurrentActiveCount(-1);
                OnSkillPointChanged?.Invoke(count);
                var talentNewPoint = chara.TalentData.NewPoint;
                OnTalentPointChanged?.Invoke(talentNewPoint);
            }
        }

        private void Data_ValueChanged(CharacterProperty arg1, Property arg2)
        {
            // Any property change refreshes the tag at the selected index.
            UpdateTeammateTag?.Invoke(teammateTagIndex, character);
        }

        public void RemoveTeammate(int index)
        {
            ICharacter teammate = teammates[index];
            // The player's own character cannot be removed, and no dialog is shown for it.
            if (teammate.Id == Game.PlayData.Player.Id)
            {
                return;
            }
            string uiTitle = string.Empty;
            string uiContent = Game.Data.Get<StringTableItem>("RemoveTeammate").StringValue;
            uiContent = string.Format(uiContent, teammate.Name);
            // The dialog has an empty title. Only a confirm removes the teammate and then triggers
            // its teammate-leave interaction.
            Game.UI.ShowDialog(uiTitle, uiContent, (confirm) =>
              {
                  if (confirm)
                  {
                      RemoveTeammate(teammate.Id);
                      Model.ShowInteractDialog(teammate.Id, InteractTriggerTime.TeammateLeave, InteractTriggerType.None);
                  }
              }, false);
        }

        private void RemoveTeammate(string id)
        {
            Model.RemoveByCharacterID(id);
            ConfrimTeammate?.Invoke();
        }

        /// <summary>
        /// Maps each list index to whether that teammate has any active skill count or new talent
        /// point; e.g. skill count 0 and talent point 2 give true. Every entry must be a Character.
        /// </summary>
        public Dictionary<int, bool> GetNewPointOfTeammates()
        {
            Dictionary<int, bool> reds = new Dictionary<int, bool>();
            int teammateIndex = 0;
            foreach (var i in teammates)
            {
                Character c = i as Character;
                var skillCount = c.SkillTree.CurrentActiveCount(-1);
                var talentNewPoint = c.TalentData.NewPoint;
                var needShow = skillCount > 0 || talentNewPoint > 0;
                reds.Add(teammateIndex, needShow);
                teammateIndex++;
            }
            return reds;
        }
    }
}
