/*
 * Holds the nullable "created after" date of one filter clause, stores DateTime.MinValue as null,
 * and calls the owning filter control's OnFilterChanged after each accepted change. GetFilter
 * turns the date back into a CreatedAfterFilter DTO. The clause counts as applied only while a
 * real date is set. Its RemoveCommand asks the owning control to remove this clause.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using PropertyChanged;
using System;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

[AddINotifyPropertyChangedInterface]
public class CreatedAfterFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private DateTime? _editValue;
    public string Title => NorrorelTranslateToken.UILabel_CreatedAfter.TokenTranslatedValue;

    public DateTime? EditValue
    {
        get { return _editValue; }
        set
        {
            if (Equals(_editValue, value))
            {
                return;
            }

            // MinValue is stored as null so ShouldBeApplied treats the clause as empty; for
            // example, setting MinValue while a date is held stores null and still notifies the
            // control.
            _editValue = value == DateTime.MinValue ? null : value;
            _filterControlViewModel.OnFilterChanged();
        }
    }

    public RelayCommand RemoveCommand { get; }

    public CreatedAfterFilterViewModel(FilterControlViewModel filterControlViewModel, CreatedAfterFilter? createdAfterFilter)
    {
        // This is assigned before EditValue is set below because the setter calls OnFilterChanged
        // on this field, so a non-null initial value already notifies the control during
        // construction.
        _filterControlViewModel = filterControlViewModel;

        RemoveCommand = new RelayCommand(_ =>
        {
            _filterControlViewModel.RemoveFilterClause(this);
        });

        EditValue = createdAfterFilter?.ValueFilter;
    }

    public CreatedAfterFilter? GetFilter()
    {
        return new CreatedAfterFilter
        {
            ValueFilter = EditValue,
        };
    }

    public bool ShouldBeApplied => EditValue is not null && EditValue != DateTime.MinValue;

    public bool ShouldAlwaysRevertToUserSettings => true;

    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(NorrorelTranslateToken.UILabel_CreatedAfter);
}
