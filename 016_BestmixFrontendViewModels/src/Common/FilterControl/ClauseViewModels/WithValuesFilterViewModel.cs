/*
 * Holds the "with values" filter mode of a filter control, with BestmixWithValuesFilterMode values
 * as its options. A change of EditValue raises notifications and calls the owner's
 * OnFilterChanged. GetFilter builds a WithValuesFilter from the chosen mode plus data taken from
 * the FilterContext given at construction. The clause is active only when a mode other than All is
 * chosen.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

public class WithValuesFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId, INotifyPropertyChanged
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private NorrorelEnum? _editValue;
    /// <summary>
    /// Supplies the parent entity, the domain type name and the site and customer callbacks. These
    /// are used only by GetFilter.
    /// </summary>
    private readonly FilterContext _filterContext;

    public event PropertyChangedEventHandler? PropertyChanged;
    
    public string Title => BestmixToken.UiLabel_PriceView.TokenTranslatedValue;
    
    public List<NorrorelEnum> WithValuesFilterValues
    {
        get
        {
            return NorrorelEnum.GetAll<BestmixWithValuesFilterMode>().ToList<NorrorelEnum>();
        }
    }
    
    public NorrorelEnum? EditValue
    {
        get => _editValue;
        set
        {
            if (Equals(_editValue, value))
                return;
            _editValue = value;
            OnPropertyChanged(nameof(ShouldBeApplied));
            OnPropertyChanged(nameof(EditValue));
            _filterControlViewModel.OnFilterChanged();
        }
    }
    
    public WithValuesFilterViewModel(FilterControlViewModel filterControlViewModel, WithValuesFilter withValuesFilter, FilterContext filterContext)
    {
        _filterControlViewModel = filterControlViewModel;
        _filterContext = filterContext;
        // A name the lookup can't resolve falls back to All. Since this goes through the setter,
        // the owner's OnFilterChanged runs during construction.
        EditValue = NorrorelEnum.GetByName<BestmixWithValuesFilterMode>(withValuesFilter.WithValuesFilterName)
                    ?? BestmixWithValuesFilterMode.All;
    }
    
    public WithValuesFilter GetFilter()
    {
        // The site and customer callbacks run each time this is called, so current selections are
        // read. A missing callback, or one that returns null, yields an empty list.
        return new WithValuesFilter
        {
            WithValuesFilterName = EditValue?.Name,
            ParentEntityId = _filterContext.ParentEntityId,
            ParentDomainTypeName = _filterContext.ForDomainTypeName,
            SelectedSitesIds = _filterContext.GetSelectedSitesIds?.Invoke() ?? new List<int>(),
            SelectedCustomersIds = _filterContext.GetSelectedCustomersIds?.Invoke() ?? new List<int>(),
        };
    }

    /// <summary>
    /// All counts as no restriction, so it is never applied.
    /// </summary>
    public bool ShouldBeApplied => EditValue != null && EditValue != BestmixWithValuesFilterMode.All;
    /// <summary>
    /// Unlike the version clause, this clause reports true here.
    /// </summary>
    public bool ShouldAlwaysRevertToUserSettings => true;
    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(BestmixToken.UiLabel_PricesWithValues);

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
