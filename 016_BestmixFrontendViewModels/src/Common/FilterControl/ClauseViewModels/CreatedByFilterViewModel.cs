/*
 * Represents a "created by" clause in a filter control, holding one BestmixCreatedByFilter choice
 * from the options in CreatedByValues. The choice starts from the name stored in a
 * CreatedByFilter, each change is reported to the owning FilterControlViewModel, and GetFilter
 * turns the choice back into a CreatedByFilter by name. The clause counts as active only when a
 * choice other than Anyone is set.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

[AddINotifyPropertyChangedInterface]
public class CreatedByFilterViewModel : IFilterControlClauseViewModel
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private BestmixCreatedByFilter _editValue;

    public CreatedByFilterViewModel(FilterControlViewModel filterControlViewModel, CreatedByFilter createdByFilter)
    {
        _filterControlViewModel = filterControlViewModel;
        RemoveCommand = new RelayCommand(_ => { _filterControlViewModel.RemoveFilterClause(this); });
        // The incoming filter is read without a null check, so it must be non-null; its name is
        // resolved through GetByName, and the owner is already set for the setter's notification.
        EditValue = BestmixCreatedByFilter.GetByName(createdByFilter.CreatedByFilterName);
    }
    public string Title => NorrorelTranslateToken.UILabel_CreatedBy.TokenTranslatedValue;
    public List<BestmixCreatedByFilter> CreatedByValues => BestmixCreatedByFilter.GetAll();

    public BestmixCreatedByFilter EditValue
    {
        get => _editValue;
        set
        {
            if (Equals(_editValue, value)) return;
            _editValue = value;
            _filterControlViewModel.OnFilterChanged();
        }
    }

    public CreatedByFilter GetFilter()
    {
        // A null choice yields a filter whose name is null.
        return new CreatedByFilter
        {
            CreatedByFilterName = EditValue?.Name
        };
    }

    public RelayCommand RemoveCommand { get; }
    public bool ShouldBeApplied => EditValue != null && EditValue != BestmixCreatedByFilter.Anyone;
    public bool ShouldAlwaysRevertToUserSettings => true;
    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(NorrorelTranslateToken.UILabel_CreatedBy);
}
