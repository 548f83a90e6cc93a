/*
 * An inventory item that owns a skill tree loaded from "SkillTree/{SkillTreeId}". The tree is
 * built lazily from Game.Data on first access to FirstSkill or SkillTree, or during
 * OnAfterItemParse while the game is playing. Loading picks the vertex with no incoming edges as
 * the first skill, sets each node item's Parent to this item, and sorts node items into per-type
 * lists. Those lists are read through the indexer, and the constructor prepares them.
 */
using System;
using System.Collections.Generic;
using EnumsNET;
using FileHelpers;
using Fenratro.Data.Converter;
using Fenratro.Data.Graph;
using Fenratro.Flow;
using Fenratro.Resource;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data
{
    public partial class SkillTreeItem : InventoryItem, ISkillTree, IBaseData
    {
        private int _exp;

        [FieldOrder(70)]
        public int MaxExp
        {
            get => _exp;
            set
            {
                if (_exp == value)
                    return;
                _exp = value;
                // This notification uses a literal name, unlike the nameof calls elsewhere.
                OnPropertyChanged("MaxExp");
            }
        }

        private string _skillTreeId;

        [FieldOrder(80)]
        public string SkillTreeId
        {
            get => _skillTreeId;
            set
            {
                if (string.Equals(_skillTreeId, value, StringComparison.OrdinalIgnoreCase))
                    return;
                _skillTreeId = value;
                // Also notifies FirstSkill and SkillTree, whose getters load the tree from this
                // id.
                OnPropertyChanged(nameof(FirstSkill));
                OnPropertyChanged(nameof(SkillTree));
                OnPropertyChanged(nameof(SkillTreeId));
            }
        }

        private HurtType _attackType;

        [FieldOrder(90)]
        public HurtType AttackType
        {
            get => _attackType;
            set
            {
                if (_attackType == value)
                    return;
                _attackType = value;
                OnPropertyChanged(nameof(AttackType));
            }
        }

        private float _felSpirit;

        [FieldOrder(120)]
        public float YinAndYang
        {
            get => _felSpirit;
            set
            {
                if (_felSpirit == value)
                    return;
                _felSpirit = value;
                // YinYangColor is notified first so anything bound to it refreshes along with the
                // value.
                OnPropertyChanged(nameof(YinYangColor));
                OnPropertyChanged(nameof(YinAndYang));
            }
        }

        private List<string> _characterList;

        [FieldOrder(150)]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> CharacterOnlyList
        {
            get => _characterList;
            set
            {
                if (_characterList == value)
                    return;
                _characterList = value;
                OnPropertyChanged(nameof(CharacterOnlyList));
            }
        }

        [FieldHidden]
        private Dictionary<SkillNodeType, List<SkillNodeItem>> _skills;

        /// <summary>
        /// Returns the list for one node type. A type not added in the constructor throws
        /// KeyNotFoundException.
        /// </summary>
        [FieldHidden]
        public List<SkillNodeItem> this[SkillNodeType index] => _skills[index];

        [FieldHidden]
        private SkillNodeItem _firstSkill;

        [FieldHidden]
        public SkillNodeItem FirstSkill
        {
            // Loads on demand. If Load returns null, _tree stays null and every later access tries
            // to load again.
            get
            {
                if (_tree == null)
                    CreateSkillTree(Game.Data);
                return _firstSkill;
            }
        }

        [FieldHidden]
        private GameBidirectionalTree<SkillNode> _tree;

        [FieldHidden]
        public GameBidirectionalTree<SkillNode> SkillTree
        {
            get
            {
                if (_tree == null)
                    CreateSkillTree(Game.Data);
                return _tree;
            }
        }

        /// <summary>
        /// Yields the Item of each vertex in tree order; an entry can be null when a node has no
        /// item.
        /// </summary>
        public IEnumerable<SkillNodeItem> GetNodes()
        {
            foreach (var skillNode in SkillTree.Vertices)
            {
                yield return skillNode.Item;
            }
        }

        private void CreateSkillTree(IDataProvider data)
        {
            var settings = new Converter.SkillTreeSerializerSettings(data);
            // The path is built from SkillTreeId; the settings carry the data provider used while
            // deserializing nodes.
            _tree = GameBidirectionalTree<SkillNode>.Load($"SkillTree/{SkillTreeId}", settings);
            if (_tree != null)
            {
                foreach (var node in _tree.Vertices)
                {
                    // A vertex with in-degree zero is the root. If several exist, the last one
                    // visited becomes _firstSkill.
                    if (_tree.InDegree(node) == 0)
                        _firstSkill = node.Item;
                    if (node.Item != null)
                    {
                        node.Item.Parent = this;
                        // Items whose Id is already in the list are skipped. The lists are never
                        // cleared, so loading twice adds no duplicates.
                        if (_skills[node.Item.Type].FindIndex(s => s.Id.Equals(node.Item.Id)) == -1)
                            _skills[node.Item.Type].Add(node.Item);
                    }
                }
            }
        }

        public override void OnAfterItemParse(IResourceProvider res, IDataProvider data)
        {
            // Outside play mode, both the base parsing and the tree load are skipped.
            if (!Application.isPlaying)
                return;
            base.OnAfterItemParse(res, data);
            CreateSkillTree(data);
        }

        /// <summary>
        /// Creates one empty list for each of the four node types so CreateSkillTree can add by
        /// node.Item.Type. A node of any other type throws there.
        /// </summary>
        public SkillTreeItem()
        {
            _skills = new Dictionary<SkillNodeType, List<SkillNodeItem>>
            {
                {SkillNodeType.Active, new List<SkillNodeItem>()},
                {SkillNodeType.Passive, new List<SkillNodeItem>()},
                {SkillNodeType.Operative, new List<SkillNodeItem>()},
                {SkillNodeType.PropertyAdd, new List<SkillNodeItem>()}
            };
        }
    }
}
