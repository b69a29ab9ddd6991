/*
 * Wraps any ISelection entity with a three-valued Selected flag that starts as null. The setter
 * ignores unchanged values and otherwise raises the inherited NotifyOfPropertyChange for Selected.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;


namespace Norrorel.Framework.Frontend.ViewModels.Dtos
{
    public class SelectionSelectionValue<TSelection> : OverwritableObject
        where TSelection : ISelection
    {
        private bool? _selected;

        public SelectionSelectionValue(TSelection entity)
        {
            Entity = entity;
        }

        public TSelection Entity { get; }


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
