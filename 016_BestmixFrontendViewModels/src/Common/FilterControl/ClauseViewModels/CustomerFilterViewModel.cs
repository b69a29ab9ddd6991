/*
 * Represents a customer clause in a filter control, where the user picks one
 * BestmixCustomerFilterMode value offered through CustomerFilterValues. The mode is rebuilt from
 * the name in a CustomerFilter, falling back to All when the name matches nothing, and GetFilter
 * stores the chosen mode's name back. Changes go to the owning FilterControlViewModel, which also
 * receives remove requests.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Frontend.ViewModels.Common.FilterControl;
using PropertyChanged;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

[AddINotifyPropertyChangedInterface]
public class CustomerFilterViewModel : IFilterControlClauseViewModel
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private NorrorelEnum _editValue;

    public CustomerFilterViewModel(FilterControlViewModel filterControlViewModel, CustomerFilter customerFilter)
    {
        _filterControlViewModel = filterControlViewModel;
        // The owner is assigned on the line above because the setter notifies it; for example, an
        // unknown name gives All, which ShouldBeApplied treats as inactive.
        EditValue = NorrorelEnum.GetByName<BestmixCustomerFilterMode>(customerFilter.CustomerFilterName) ?? BestmixCustomerFilterMode.All;
        RemoveCommand = new RelayCommand(_ => { _filterControlViewModel.RemoveFilterClause(this); });
    }
    public string Title => BestmixDomainType.Customer.TranslateTokenPlural.TokenTranslatedValue;
    /// <summary>
    /// The modes are exposed as the base NorrorelEnum type so each entry matches the type of
    /// EditValue.
    /// </summary>
    public List<NorrorelEnum> CustomerFilterValues => NorrorelEnum.GetAll<BestmixCustomerFilterMode>().ToList<NorrorelEnum>();
    public NorrorelEnum EditValue
    {
        get => _editValue;
        set
        {
            if (Equals(_editValue, value)) return;
            _editValue = value;
            _filterControlViewModel.OnFilterChanged();
        }
    }

    public CustomerFilter GetFilter()
    {
        return new CustomerFilter
        {
            CustomerFilterName = EditValue?.Name
        };
    }

    public RelayCommand RemoveCommand { get; }

    /// <summary>
    /// All means no restriction, so only another mode makes the clause apply.
    /// </summary>
    public bool ShouldBeApplied => EditValue != null && EditValue != BestmixCustomerFilterMode.All;
    public bool ShouldAlwaysRevertToUserSettings => true;
    public bool ForceExecution => false;
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(NorrorelTranslateToken.UILabel_Customer);
}
