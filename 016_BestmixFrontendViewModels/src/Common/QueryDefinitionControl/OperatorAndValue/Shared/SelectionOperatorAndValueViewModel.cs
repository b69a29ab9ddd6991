/*
 * Lets a query filter row pick a selection operator and a set of saved selections of one domain
 * type. The constructor fills the operator list, sets the starting operator, and wraps the given
 * selections in a SelectedEntitiesValueViewModel. The command opens a pick-from-list dialog
 * limited to the domain type, and replaces Value only when the dialog is confirmed. Validate sets
 * the two error flags, and HasErrors combines them; changing the operator clears its flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;

using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared
{
    [AddINotifyPropertyChangedInterface]
    public class SelectionOperatorAndValueViewModel : IOperatorAndValueViewModel
    {
        private readonly IDialogProvider _dialogProvider;
        private readonly NorrorelDomainType _domainType;

        private SelectionFilterOperator _operator;

        [AlsoNotifyFor(nameof(HasErrors))]
        public bool OperatorHasErrors { get; set; }

        public SelectedEntitiesValueViewModel Value { get; private set; }

        [AlsoNotifyFor(nameof(HasErrors))]
        public bool ValueHasErrors { get; private set; }

        public SelectionOperatorAndValueViewModel(
            IDialogProvider dialogProvider,
            NorrorelDomainType domainType,
            SelectionFilterOperator filterOperator,
            FilterLogicalOperator filterLogicalOperator,
            IList<ListSelection> selectedListObjects)
        {
            _dialogProvider = dialogProvider;
            _domainType = domainType;

            // Every defined selection operator is offered; this list is not filtered later.
            Operators = NorrorelEnum.GetAll<SelectionFilterOperator>().ToReadOnlyCollection();
            SelectSelectionsCommand = new RelayCommand(SelectEntities);

            Operator = filterOperator;
            Value = CreateSelectedEntitiesValueViewModel(filterLogicalOperator, selectedListObjects);
        }

        public IReadOnlyCollection<SelectionFilterOperator> Operators { get; }

        public SelectionFilterOperator Operator
        {
            get => _operator;
            set
            {
                // The early return keeps an assignment of the same operator from clearing an error
                // flag that Validate has set.
                if (Equals(_operator, value)) { return; }
                _operator = value;

                OperatorHasErrors = false;
            }
        }
        public RelayCommand SelectSelectionsCommand { get; }
        public bool HasErrors => OperatorHasErrors || ValueHasErrors;

        public void Validate()
        {
            // Value is created in the constructor and on confirm, so the check that matters is
            // whether any selection was chosen.
            OperatorHasErrors = Operator == null;
            ValueHasErrors = (Value?.SelectedEntities).IsNullOrEmpty();
        }

        private async Task SelectEntities(object obj)
        {
            var selectFromListContext = new SelectFromListContext<ListSelection>
            {
                HideFolderNavigationPane = false,
                HideSelectedItemsPane = false,
                GridOptions = new SelectGridOptions().WithExcludeHeaders(NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn, NorrorelTranslateToken.Field_Type, NorrorelTranslateToken.Field_Public),
            };

            // The dialog lists only the selections whose domain type name matches the one given to
            // this row.
            var rootFilter = new NorrorelFilter<ListSelection>(selection => selection.DomainTypeName, NorrorelFilterOperator.EqualTo, _domainType.Name);

            // The dialog starts with the current ids ticked and the current AND/OR choice, so
            // reopening it edits the existing selection.
            var dialog = new QueryDefinitionSelectEntityFromListDialogViewModel<ListSelection>(rootFilter, selectFromListContext, true, Value.SelectedIds)
            {
                SelectedDialogLogicalOperatorName = DialogLogicalOperator.FromFilterLogicalOperator(Value.LogicalOperator).Name
            };
            // When the dialog is cancelled, Value and its display text stay as they were.
            if (await _dialogProvider.ShowDialog(dialog))
            {
                var logicalOperator = dialog.SelectedDialogLogicalOperator.ToFilterLogicalOperator();
                // A new value object is built, not an edit of the old one, because the display
                // text is worked out only in its constructor. ValueHasErrors is not reset here; it
                // changes at the next Validate.
                Value = CreateSelectedEntitiesValueViewModel(logicalOperator, dialog.SelectedItems);
            }
        }

        private static SelectedEntitiesValueViewModel CreateSelectedEntitiesValueViewModel(FilterLogicalOperator logicalOperator, IEnumerable<ListSelection> selectedListObjects)
        {
            // The type argument is used only for the empty prompt, which then names the
            // list-selection entity.
            return new SelectedEntitiesValueViewModel(logicalOperator, selectedListObjects, typeof(ListSelection));
        }
    }
}
