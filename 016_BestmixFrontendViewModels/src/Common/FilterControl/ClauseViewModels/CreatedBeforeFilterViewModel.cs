/*
 * Represents a single "created before" date clause inside a filter control: it loads its starting
 * date from a CreatedBeforeFilter, lets the user edit it, and builds a fresh CreatedBeforeFilter
 * from the current date on demand. Every real change to the date notifies the owning
 * FilterControlViewModel, and the remove command asks that same owner to drop this clause.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

[AddINotifyPropertyChangedInterface]
public class CreatedBeforeFilterViewModel : IFilterControlClauseViewModel
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private DateTime? _editValue;

    public CreatedBeforeFilterViewModel(FilterControlViewModel filterControlViewModel, CreatedBeforeFilter createdBeforeFilter)
    {
        _filterControlViewModel = filterControlViewModel;
        RemoveCommand = new RelayCommand(_ => { _filterControlViewModel.RemoveFilterClause(this); });
        // The owner is assigned first because the EditValue setter calls it; a null filter or a
        // null date leaves the field null and returns before any change is raised.
        EditValue = createdBeforeFilter?.ValueFilter;
    }
    public string Title => NorrorelTranslateToken.UILabel_CreatedBefore.TokenTranslatedValue;
    
    public DateTime? EditValue         
    {
        get => _editValue;
        set
        {
            if (Equals(_editValue, value)) return;
            // DateTime.MinValue is stored as null, so an unset picker value counts as no date at
            // all.
            _editValue = value == DateTime.MinValue ? null : value;
            _filterControlViewModel.OnFilterChanged();
        }
    }

    public CreatedBeforeFilter GetFilter()
    {
        return new CreatedBeforeFilter
        {
            ValueFilter = EditValue
        };
    }

    public RelayCommand RemoveCommand { get; }

    public bool ShouldBeApplied => EditValue != null && EditValue != DateTime.MinValue;
    public bool ShouldAlwaysRevertToUserSettings => true;
    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(NorrorelTranslateToken.UILabel_CreatedBefore);
}
