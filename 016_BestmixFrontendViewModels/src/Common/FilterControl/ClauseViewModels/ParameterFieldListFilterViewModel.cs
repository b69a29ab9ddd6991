/*
 * Represents a clause that filters by the values of a field-list parameter: the user selects
 * entries from the parameter's ListValues, and GetFilter sends their codes with the IsIn operator.
 * The constructor restores the selection from a ParametersFieldListFilter, each new selection is
 * reported to the owning FilterControlViewModel, and the remove command asks that owner to drop
 * the clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

[AddINotifyPropertyChangedInterface]
public class ParameterFieldListFilterViewModel : IFilterControlClauseViewModel
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private List<object> _editValue;

    
    public ParameterFieldListFilterViewModel(FilterControlViewModel filterControlViewModel, ListParameter parameter, ParametersFieldListFilter parametersFieldListFilter)
    {
        Ensure.That(parameter.IsFieldList,"");
        Parameter = parameter;
        _filterControlViewModel = filterControlViewModel;
        RemoveCommand = new RelayCommand(_ => { _filterControlViewModel.RemoveFilterClause(this); });
        // A stored filter with any other operator restores nothing, leaving EditValue null so the
        // clause is not applied.
        if (parametersFieldListFilter.OperatorName != ForeignKeyFilterOperator.IsIn.Name) return;
        // Stored codes select matching list values and codes missing from ListValues are dropped;
        // for example, values A, B, C with stored codes B and Z give a selection of just B.
        if(!parametersFieldListFilter.Codes.IsNullOrEmpty()) EditValue = parameter.ListValues.Where(x => parametersFieldListFilter.Codes!=null && parametersFieldListFilter.Codes.Contains(x.Code)).ToList<object>();

    }

    public ListParameter          Parameter { get; }

    public List<object> EditValue         
    {
        get => _editValue;
        set
        {
            // Lists compare by reference here, so assigning any new list instance counts as a
            // change.
            if (Equals(_editValue, value)) return;
            _editValue = value;
            _filterControlViewModel.OnFilterChanged();
        }
    }

    /// <summary>
    /// Every item in EditValue must be a ParameterListValue, since the codes are read through a
    /// cast.
    /// </summary>
    public ParametersFieldListFilter GetFilter()
    {
        return new ParametersFieldListFilter
        {
            ParameterId = Parameter.Id,            
            OperatorName = ForeignKeyFilterOperator.IsIn.Name,
            Codes = EditValue?.Cast<ParameterListValue>().Select(x => x.Code).ToList()
        };
    }

    public RelayCommand RemoveCommand { get; }

    public bool ShouldBeApplied => EditValue?.Cast<ParameterListValue>().Any() == true;
    public bool ShouldAlwaysRevertToUserSettings => true;
    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(BestmixToken.UiLabel_Parameters);
}
