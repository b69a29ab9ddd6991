/*
 * Holds the version filter chosen in a filter control. The allowed values depend on the owner's
 * DomainType: Product, Recipe, Label and ProductCommunication are handled, and any other type
 * makes the constructor and VersionValues throw NotImplementedException. The constructor turns the
 * stored filter name into an enum value. Each later change of EditValue raises notifications and
 * then tells the owner through OnFilterChanged. GetFilter turns the current choice back into a
 * VersionFilter by name. ShouldBeApplied decides whether the clause is active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Interfaces.FilterControl;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Shared;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Common.FilterControl.ClauseViewModels;

public class VersionFilterViewModel : IFilterControlClauseViewModel, IHasAutomationId, INotifyPropertyChanged
{
    private readonly FilterControlViewModel _filterControlViewModel;
    private NorrorelEnum? _editValue;
    private bool _isInitialized;

    public event PropertyChangedEventHandler? PropertyChanged;

    public bool IsInitialized
    {
        get => _isInitialized;
        set
        {
            // Equal values return early, so no notifications fire. Setting IsInitialized also
            // re-raises ShouldBeApplied, because the Product rule reads it.
            if (_isInitialized == value)
                return;
            _isInitialized = value;
            OnPropertyChanged(nameof(ShouldBeApplied));
            OnPropertyChanged(nameof(IsInitialized));
        }
    }
    public string Title => NorrorelTranslateToken.UILabel_Version.TokenTranslatedValue;
    /// <summary>
    /// A new list is built on each read. ProductCommunication reuses the product version values.
    /// </summary>
    public List<NorrorelEnum> VersionValues
    {
        get
        {
            if (_filterControlViewModel.DomainType == BestmixDomainType.Product)
                return BestmixProductVersionFilter.GetAll().ToList<NorrorelEnum>();
            if (_filterControlViewModel.DomainType == BestmixDomainType.Recipe)
                return BestmixRecipeVersionFilter.GetAll().ToList<NorrorelEnum>();
            if (_filterControlViewModel.DomainType == BestmixDomainType.Label)
                return BestmixLabelFilter.GetAll().ToList<NorrorelEnum>();
            if (_filterControlViewModel.DomainType == BestmixDomainType.ProductCommunication)
                return BestmixProductVersionFilter.GetAll().ToList<NorrorelEnum>();
            throw new NotImplementedException();
        }
    }
    
    public NorrorelEnum? EditValue
    {
        get => _editValue;
        set
        {
            // Object.Equals accepts null on either side, so clearing an already null value does
            // nothing.
            if (Equals(_editValue, value))
                return;
            _editValue = value;
            OnPropertyChanged(nameof(ShouldBeApplied));
            OnPropertyChanged(nameof(EditValue));
            // The owner is told only after both notifications have been raised, so its handlers
            // see the new value.
            _filterControlViewModel.OnFilterChanged();
        }
    }
    
    public VersionFilterViewModel(FilterControlViewModel filterControlViewModel, VersionFilter versionFilter)
    {
        _filterControlViewModel = filterControlViewModel;
        // Because this goes through the EditValue setter, a lookup that yields a value fires
        // OnFilterChanged while the object is still being built. A null result equals the initial
        // null and raises nothing.
        if (_filterControlViewModel.DomainType == BestmixDomainType.Recipe)
            EditValue = BestmixRecipeVersionFilter.GetByName(versionFilter.VersionFilterName);
        else if (_filterControlViewModel.DomainType == BestmixDomainType.Product)
            EditValue = BestmixProductVersionFilter.GetByName(versionFilter.VersionFilterName);
        else if (_filterControlViewModel.DomainType == BestmixDomainType.Label)
            EditValue = BestmixLabelFilter.GetByName(versionFilter.VersionFilterName);
        else if (_filterControlViewModel.DomainType == BestmixDomainType.ProductCommunication)
            EditValue = BestmixProductVersionFilter.GetByName(versionFilter.VersionFilterName);
        else
            throw new NotImplementedException();
    }
    
    /// <summary>
    /// A null EditValue gives a VersionFilter whose VersionFilterName is null.
    /// </summary>
    public VersionFilter GetFilter()
    {
        return new VersionFilter
        {
            VersionFilterName = EditValue?.Name,
        };
    }

    /// <summary>
    /// For Recipe, Label and ProductCommunication only a non-"All" choice counts. For Product, All
    /// counts once IsInitialized is true: All with false gives false, All with true gives true.
    /// Other domain types yield false here instead of throwing.
    /// </summary>
    public bool ShouldBeApplied =>
        EditValue != null
        && 
            (
                (_filterControlViewModel.DomainType == BestmixDomainType.Recipe && EditValue != BestmixRecipeVersionFilter.All)
                ||
                (_filterControlViewModel.DomainType == BestmixDomainType.Product && (IsInitialized || EditValue != BestmixProductVersionFilter.All))
                ||
                (_filterControlViewModel.DomainType == BestmixDomainType.Label && EditValue != BestmixLabelFilter.All)
                ||
                (_filterControlViewModel.DomainType == BestmixDomainType.ProductCommunication && EditValue != BestmixProductVersionFilter.All)
            )
        ;
    
    public bool ShouldAlwaysRevertToUserSettings => false;
    public bool ForceExecution => false;
    /// <summary>
    /// The automation id comes from the same version label token that Title translates.
    /// </summary>
    public string AutomationId => AutomationIdHelper.GetAutomationIdForFilterControlButton(NorrorelTranslateToken.UILabel_Version);

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
