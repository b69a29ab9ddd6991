/*
 * Represents a clause that stands for a saved query definition inside a filter control. It keeps
 * the ListQueryDefinition and its QueryDefinitionFilter as given, shows the definition's
 * description through EditValue, and reports edits of that text to the owning
 * FilterControlViewModel, which also handles the remove command. The clause is always applied.
 */
using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

[AddINotifyPropertyChangedInterface]
public class QueryDefinitionFilterViewModel : IFilterControlClauseViewModel
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private string _editValue;

    public QueryDefinitionFilterViewModel(FilterControlViewModel filterControlViewModel, ListQueryDefinition queryDefinition, QueryDefinitionFilter queryDefinitionFilter)
    {
        QueryDefinition = queryDefinition;
        QueryDefinitionFilter = queryDefinitionFilter;
        _filterControlViewModel = filterControlViewModel;
        RemoveCommand = new RelayCommand(_ => { _filterControlViewModel.RemoveFilterClause(this); });
        // The owner is assigned first because this setter call notifies it; the text serves as a
        // label and is not copied into QueryDefinitionFilter.
        EditValue = queryDefinition.DescriptionOrNoDescription;
    }

    public string          Title => BestmixToken.Navigation_Query.TokenTranslatedValue;

    public ListQueryDefinition QueryDefinition { get; }
    public QueryDefinitionFilter QueryDefinitionFilter { get; }
    
    public string EditValue         
    {
        get => _editValue;
        set
        {
            // Strings are compared ordinally, so a change in letter case alone still notifies the
            // owner.
            if (string.Equals(_editValue, value, StringComparison.Ordinal)) return;
            _editValue = value;            
            _filterControlViewModel.OnFilterChanged();
        }
    }

    public RelayCommand RemoveCommand { get; }
    public bool ShouldBeApplied => true;
    public bool ShouldAlwaysRevertToUserSettings => true;
    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(BestmixToken.Field_QueryDefinition);
}
