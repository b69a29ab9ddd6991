/*
 * Describes one node of an equation index tree, with its hierarchy ids, display token, image and
 * script snippet. Its NodeType selects which pane applies. EquationTreeNodeIdGenerator hands out
 * ids in fixed increments and can remember one of them as a reference list root.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Dtos.Equations
{
    public class EquationIndexTreeNode : IHierarchical, IHasDisplayToken, IHasImage
    {
        public EquationIndexTreeNodeType NodeType { get; set; }
        public NorrorelTranslateToken DisplayToken { get; set; }
        public int HierarchicalId { get; set; }
        public int? ParentId { get; set; }
        public int SiblingPosition { get; set; }
        public string ScriptSnippet { get; set; } = "{0}";
        public NorrorelImage Image { get; set; }

        /// <summary>
        /// Both flags are computed from NodeType, so at most one of them is true.
        /// </summary>
        public bool UseSelectFromListPane => NodeType == EquationIndexTreeNodeType.SelectFromListItems;
        public bool UseCodeDescGridPane => NodeType == EquationIndexTreeNodeType.CodeDescriptionItems;
        public Func<IViewModelWithSelectedItem>? SelectFromListCreator { get; set; }
        public IList<EquationCodeDescriptionItem>? Items { get; set; }
    }

    public class EquationTreeNodeIdGenerator
    {
        private int _current;
        private readonly int _step;

        public EquationTreeNodeIdGenerator(int start = 0, int step = 20)
        {
            _current = start;
            _step = step;
        }

        /// <summary>
        /// Advances before returning, so with the defaults the first id is 20, then 40. The start
        /// value itself is never returned.
        /// </summary>
        public int Next()
        {
            _current += _step;
            return _current;
        }

        /// <summary>
        /// Returns the last issued id, or the start value if none has been issued, without
        /// advancing.
        /// </summary>
        public int Peek() => _current;

        public int ReferenceListRootId { get; private set; }

        public void MarkAsReferenceListRoot()
        {
            // Records the most recently issued id, so Next must already have been called for the
            // root's node. Otherwise the start value is stored.
            ReferenceListRootId = _current;
        }
    }
}
