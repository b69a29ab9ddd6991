/*
 * Edits the allergen part of a formula filter: a set of selected allergens plus, once any are
 * chosen, a sub view model for the allergen property, operator and value. Allergens come either
 * from a list dialog opened by SelectAllergenCommand or from a saved filter's AllergenIds resolved
 * through the list object cache. Both paths replace Value with a new
 * SelectedEntitiesValueViewModel. The Value setter drives the remaining state: it sets
 * ValueHasErrors from whether the selection is empty and creates the sub view model on the first
 * non-empty selection. HasErrors combines that flag with the sub view model's errors.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Formula.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.Dialogs;
using Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Shared;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Formulas;


public class FormulaAllergenValueViewModel :
IOperatorAndValueViewModel, INotifyPropertyChanged
{
    //--- fields
    readonly IDialogProvider _dialogProvider;
    readonly IListObjectCache _listObjectCache;

    //--- constructors
    public FormulaAllergenValueViewModel(IDialogProvider dialogProvider,
        IListObjectCache listObjectCache)
    {
        _dialogProvider = dialogProvider;
        _listObjectCache = listObjectCache;
        // Starting with an empty selection sets ValueHasErrors and leaves the sub view model null,
        // so a new instance reports errors until allergens are chosen.
        Value = CreateSelectedEntitiesValueViewModel([]);
        SelectAllergenCommand = new RelayCommand(SelectAllergens);
    }

    public RelayCommand SelectAllergenCommand
    {
        get;
    }
    public FormulaAllergenPropertySubViewModel AllergenPropertySubViewModel
    {
        get;
        set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(HasErrors), nameof(AllergenPropertySubViewModel));
        }
    }
    public bool ValueHasErrors
    {
        get;
        set
        {
            if(field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(HasErrors), nameof(ValueHasErrors));
        }
    }
    public bool HasErrors => ValueHasErrors || AllergenPropertySubViewModel is null || AllergenPropertySubViewModel.HasErrors;

    public async Task InitializeFilter(FormulaAllergenValueFilter filter)
    {
        // A null or empty id list returns early and leaves the current selection and sub view
        // model untouched.
        if(filter.AllergenIds.IsNullOrEmpty())
        {
            return;
        }

        List<ListAllergen> allergens =  _listObjectCache.Get<ListAllergen>(filter.AllergenIds);
        // Setting Value here creates the sub view model when the resolved list is non-empty, so
        // the next step has a target; if the cache returns no allergens, the property part of the
        // filter is not applied.
        Value = CreateSelectedEntitiesValueViewModel(allergens);
        if (AllergenPropertySubViewModel != null)
        {
            await AllergenPropertySubViewModel.InitializeFilter(filter);
        }
    }

    //--- Select Allergen
    async Task SelectAllergens(object commandParameter)
    {
        // The dialog opens with the current selection preselected, so confirming it without
        // changes keeps the same allergens.
        QueryDefinitionSelectEntityFromListDialogViewModel<ListAllergen> selectEntityFromListDialogViewModel =
            CreateSelectEntityDialog();
        await ShowSelectEntityFromListDialog(selectEntityFromListDialogViewModel);
    }

    QueryDefinitionSelectEntityFromListDialogViewModel<ListAllergen> CreateSelectEntityDialog()
    {
        var context = new SelectFromListContext<ListAllergen>
        {
            GridOptions = new SelectGridOptions().WithExcludeHeaders(NorrorelTranslateToken.Field_ModifiedBy, NorrorelTranslateToken.Field_ModifiedOn)
        };

        return new QueryDefinitionSelectEntityFromListDialogViewModel<ListAllergen>
        (
            filter: null,
            selectContext: context,
            isLogicalOperatorVisible: false,
            preselectedIds: Value.SelectedIds
        );
    }

    async Task ShowSelectEntityFromListDialog(QueryDefinitionSelectEntityFromListDialogViewModel<ListAllergen> dialog)
    {
        // Value is replaced only when the dialog returns true; cancelling keeps the previous
        // selection.
        if (await _dialogProvider.ShowDialog(dialog))
        {
            Value = CreateSelectedEntitiesValueViewModel(dialog.SelectedItems);
        }
    }

    SelectedEntitiesValueViewModel CreateSelectedEntitiesValueViewModel(
        IEnumerable<ListAllergen> selectedListObjects,
        NorrorelTranslateToken overrideDisplayToken = null)
    {
        // Selected allergens are combined with Or; no caller in this class passes
        // overrideDisplayToken, so it stays null.
        return new SelectedEntitiesValueViewModel(FilterLogicalOperator.Or, selectedListObjects, BestmixDomainType.Allergen.ListObjectType, overrideDisplayToken);
    }

    public SelectedEntitiesValueViewModel Value
    {
        get;
        private set
        {
            if(Equals(field, value))
            {
                return;
            }

            field = value;
            OnPropertyChanged(nameof(Value));
            // A non-empty selection clears the value error; an empty one sets it.
            ValueHasErrors = !value.SelectedIds.IsNotNullOrEmpty();

            // The sub view model is only ever created here, never removed: after selecting two
            // allergens and then none, ValueHasErrors becomes true but the sub view model and its
            // choices remain.
            if (AllergenPropertySubViewModel == null)
            {
                AllergenPropertySubViewModel = value.SelectedIds.IsNotNullOrEmpty() ? new() : null;
            }
        }
    }

    public void Validate()
    {
        // ValueHasErrors is not recomputed here because the Value setter keeps it current.
        AllergenPropertySubViewModel?.Validate();
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(params string[] propertyNames)
    {
        foreach (string propertyName in propertyNames)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
