/*
 * Wraps a query definition with a three-valued Selected flag (true, false or null, starting as
 * null). Each real change is reported through the inherited NotifyOfPropertyChange.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;

namespace Norrorel.Framework.Frontend.ViewModels.Dtos
{
    public class QueryDefinitionSelectionValue : OverwritableObject
    {
        private bool? _selected;

        public QueryDefinitionSelectionValue(IQueryDefinition entity)
        {
            Entity = entity;
        }

        public IQueryDefinition Entity { get; }

        public bool? Selected
        {
            get => _selected;
            set
            {
                if (_selected == value)
                    return;

                _selected = value;
                NotifyOfPropertyChange(nameof(Selected));
            }
        }
    }
}
