/*
 * Describes a rumor as a tab-delimited record with group ids, a weight, a talk id, a repeat flag
 * and a condition graph, in that column order. Weight, GroupId and IsRepeating notify on change.
 * TalkItemId, TalkItem and Condition are plain fields that raise nothing.
 */
using UnityEngine;
using FileHelpers;
using System.Collections.Generic;
using Fenratro.Flow;
using Fenratro.Data.Converter;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class RumorItem : Item
    {
        private List<string> _groupId;

        [FieldOrder(5)]
        [DisplayName("群組編號")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> GroupId
        {
            get => _groupId;
            set
            {
                // Reference comparison: changing the existing list in place raises no
                // notification.
                if (_groupId == value)
                    return;
                _groupId = value;
                OnPropertyChanged(nameof(GroupId));
            }
        }

        private int _weight;

        [FieldOrder(10)]
        [DisplayName("權重")]
        public int Weight
        {
            get => _weight;
            set
            {
                if (_weight == value)
                    return;
                _weight = value;
                OnPropertyChanged(nameof(Weight));
            }
        }

        /// <summary>
        /// Only the id is stored as a column. LinkTo names TalkItem as the field it links to, and
        /// FieldHidden keeps TalkItem out of the record.
        /// </summary>
        [LinkTo(nameof(TalkItem))]
        [FieldOrder(20)]
        [DisplayName("對話ID")]
        public string TalkItemId;
        [FieldHidden]
        public NpcTalkItem TalkItem;

        private bool _repeat;

        [FieldOrder(30)]
        [DisplayName("可否重複")]
        public bool IsRepeating
        {
            get => _repeat;
            set
            {
                if (_repeat == value)
                    return;
                _repeat = value;
                OnPropertyChanged(nameof(IsRepeating));
            }
        }

        /// <summary>
        /// FieldOrder 1000 places the condition graph after every other column;
        /// BaseFlowGraphConverter reads it from the column text.
        /// </summary>
        [FieldOrder(1000)]
        [FieldConverter(typeof(BaseFlowGraphConverter))]
        [DisplayName("條件")]
        public BaseFlowGraph Condition;
    }
}
