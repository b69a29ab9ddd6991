/*
 * Hosts the consolidated materials page of a multiblend recipe as a container of two child views:
 * a consumption control and, in non-batch projects only, an overview control. The constructor
 * derives multi-dimension and batch flags from the project type, builds one consolidated-materials
 * controller and shares it with both children, then activates the consumption view on tab 0.
 * Notifications from the owning editor are forwarded to the children. The overview is always
 * reached through null-conditional calls because batch projects never create it.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.ConsolidatedMaterials;

public sealed class RecipeMultiblendConsolidatedMaterialsViewModel : EditViewModelPartBase<RecipeMultiblend>
{
    /// <summary>
    /// Index of the consumption tab, selected when the page is constructed.
    /// </summary>
    private const int TabIndexConsumption = 0;

    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    private readonly NorrorelUserSettingKey _layoutControlUserSettingKey;

    private readonly MultiblendConsolidatedMaterialsConsumptionControlViewModel _consumptionControl;
    private readonly MultiblendConsolidatedMaterialsOverviewControlViewModel _consumptionOverviewControl;

    public RecipeMultiblendConsolidatedMaterialsViewModel(
        RecipeMultiblendViewModelHelper viewModelHelper,
        RecipeMultiblendExtraInformationViewModel extraInformationViewModel,
        bool showRootMinMaxColumns,
        bool rootMinMaxEditable)
    {
        _viewModelHelper = viewModelHelper;
        // Only the key is resolved here. The setting itself is loaded in OnInitialized, after the
        // base initialization has run.
        _layoutControlUserSettingKey = _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ConsolidatedMaterials_LayoutControl);
        IsMultiDimension = BestmixFormulaProjectSpecificType.IsMultiDimensionType(_viewModelHelper.ProjectTemplate.ProjectTypeName);
        IsBatchProject = BestmixFormulaProjectSpecificType.IsBatchProjectType(_viewModelHelper.ProjectTemplate.ProjectTypeName);
        ExtraInformationViewModel = extraInformationViewModel;

        // The reference external constraint id from application settings is passed to the
        // controller at construction and is not read again by this class.
        var applicationSettings = new ApplicationSettings(ClientContext);
        var referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;

        // The controller receives this view model and is shared by both child controls, so they
        // work against the same controller instance.
        ConsolidatedMaterialsController = new MultiblendConsolidatedMaterialsController(
            this,
            viewModelHelper,
            referenceExternalConstraintId);

        _consumptionControl = new MultiblendConsolidatedMaterialsConsumptionControlViewModel(
            ConsolidatedMaterialsController,
            _viewModelHelper,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ConsolidatedMaterials_DetailLayoutControl),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ConsolidatedMaterials_MaterialsGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ConsolidatedMaterials_ViewFilter),
            IsBatchProject,
            showRootMinMaxColumns,
            rootMinMaxEditable);

        // Batch projects skip the overview, leaving _consumptionOverviewControl and
        // ConsumptionOverviewControl null.
        if (!IsBatchProject)
        {
            _consumptionOverviewControl = new MultiblendConsolidatedMaterialsOverviewControlViewModel(
                ConsolidatedMaterialsController,
                _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_ConsolidatedMaterials_Overview_Grid),
                IsMultiDimension);
        }

        // Both children are added in this order, so the consumption control is always the first
        // item.
        Items.Add(_consumptionControl);
        Items.Add(_consumptionOverviewControl);

        // The consumption control starts active, matching the tab index set below.
        ActiveItem = _consumptionControl;

        ConsumptionControl = _consumptionControl;
        ConsumptionOverviewControl = _consumptionOverviewControl;

        SelectedConsolidatedMaterialsTabIndex = TabIndexConsumption;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_ConsolidatedMaterials;

    private int _selectedConsolidatedMaterialsTabIndex;
    public int SelectedConsolidatedMaterialsTabIndex
    {
        get => _selectedConsolidatedMaterialsTabIndex;
        set
        {
            // Returning early on an unchanged index avoids raising PropertyChanged for no change.
            if (_selectedConsolidatedMaterialsTabIndex == value)
            {
                return;
            }

            _selectedConsolidatedMaterialsTabIndex = value;
            OnPropertyChanged(nameof(SelectedConsolidatedMaterialsTabIndex));
        }
    }

    private RecipeMultiblendExtraInformationViewModel _extraInformationViewModel;
    public RecipeMultiblendExtraInformationViewModel ExtraInformationViewModel
    {
        get => _extraInformationViewModel;
        set
        {
            // Equals guards against redundant notifications; reassigning the same instance or null
            // twice does nothing.
            if (Equals(_extraInformationViewModel, value))
            {
                return;
            }

            _extraInformationViewModel = value;
            OnPropertyChanged(nameof(ExtraInformationViewModel));
        }
    }

    private IMultiblendConsolidatedMaterialsController _consolidatedMaterialsController;
    public IMultiblendConsolidatedMaterialsController ConsolidatedMaterialsController
    {
        get => _consolidatedMaterialsController;
        private set
        {
            if (Equals(_consolidatedMaterialsController, value))
            {
                return;
            }

            _consolidatedMaterialsController = value;
            OnPropertyChanged(nameof(ConsolidatedMaterialsController));
        }
    }

    private IMultiblendConsolidatedMaterialsConsumptionControlViewModel _consumptionControlValue;
    public IMultiblendConsolidatedMaterialsConsumptionControlViewModel ConsumptionControl
    {
        get => _consumptionControlValue;
        private set
        {
            if (Equals(_consumptionControlValue, value))
            {
                return;
            }

            _consumptionControlValue = value;
            OnPropertyChanged(nameof(ConsumptionControl));
        }
    }

    private IMultiblendConsolidatedMaterialsConsumptionOverviewControlViewModel _consumptionOverviewControlValue;
    public IMultiblendConsolidatedMaterialsConsumptionOverviewControlViewModel ConsumptionOverviewControl
    {
        get => _consumptionOverviewControlValue;
        private set
        {
            if (Equals(_consumptionOverviewControlValue, value))
            {
                return;
            }

            _consumptionOverviewControlValue = value;
            OnPropertyChanged(nameof(ConsumptionOverviewControl));
        }
    }

    public bool IsMultiDimension { get; }

    public bool IsBatchProject { get; }

    private IControlUserSetting _layoutControlUserSetting;
    public IControlUserSetting LayoutControlUserSetting
    {
        get => _layoutControlUserSetting;
        private set
        {
            if (Equals(_layoutControlUserSetting, value))
            {
                return;
            }

            _layoutControlUserSetting = value;
            OnPropertyChanged(nameof(LayoutControlUserSetting));
        }
    }

    /// <summary>
    /// Delegates to the consumption control and has no value of its own.
    /// </summary>
    public bool SolutionAvailable => _consumptionControl.SolutionAvailable;

    public override async Task OnInitialized()
    {
        // Base initialization runs first, so UserSettingsService is used only after it.
        await base.OnInitialized();

        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_layoutControlUserSettingKey);
    }

    protected override async Task OnAfterEntityRefresh()
    {
        // The consumption control refreshes first. The overview refresh is awaited only if the
        // overview exists; otherwise the completed task makes this a no-op.
        await ConsumptionControl.OnAfterEntityRefresh();
        await (ConsumptionOverviewControl?.OnAfterEntityRefresh() ?? Task.CompletedTask);
    }

    public async Task OnAfterSolutionChanged()
    {
        // Ignored until the page is initialized. After a solution change the overview runs its
        // entity-refresh path, since it has no solution-specific handler here.
        if (IsInitialized)
        {
            await ConsumptionControl.OnAfterSolutionChanged();
            await (ConsumptionOverviewControl?.OnAfterEntityRefresh() ?? Task.CompletedTask);
        }
    }

    public void OnAfterBatchWeightChanged()
    {
        // The batch weight change reaches only the consumption control, and only after
        // initialization.
        if (IsInitialized)
        {
            ConsumptionControl.OnAfterBatchWeightChanged();
        }
    }

    public async Task OnAfterSiteFilterSelected(int siteId)
    {
        // Forwarded without an IsInitialized check, unlike most notifications here.
        await ConsumptionControl.OnAfterSiteFilterSelected(siteId);
    }

    public async Task OnAfterDimensionFilterSelected(int dimensionId)
    {
        await ConsumptionControl.OnAfterDimensionFilterSelected(dimensionId);
    }

    public void OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
    {
        // Price edits reach only the consumption control, and only once initialized.
        if (IsInitialized)
        {
            ConsumptionControl.OnMaterialsMarketPriceValueChanged(eventArgs);
        }
    }

    public async Task SolutionAvailabilityChanged(bool available)
    {
        // Forwarded whether or not the page is initialized.
        await ConsumptionControl.SolutionAvailabilityChanged(available);
    }

    public void ClearSensitivity()
    {
        // Skipped before initialization; the overview is not cleared.
        if (IsInitialized)
        {
            ConsumptionControl.ClearSensitivity();
        }
    }

    public void ClearPreviousSolution()
    {
        // Only the consumption control keeps a previous solution to clear, and only once
        // initialized.
        if (IsInitialized)
        {
            ConsumptionControl.ClearPreviousSolution();
        }
    }

    public void RefreshOnNextActivate()
    {
        // Forwarded unconditionally; the deferred refresh is left to the consumption control.
        ConsumptionControl.RefreshOnNextActivate();
    }

    public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
    {
        if (IsInitialized)
        {
            ConsumptionControl.OnMaterialConstraintTypeChanged(eventArgs);
        }
    }

    public async Task OnMaterialConstraintValueChanged(MaterialConstraintValueChangedEventArgs eventArgs)
    {
        // Handled only when initialized and not the active page, so edits made while this page is
        // active are not pushed back into it.
        if (IsInitialized && !IsActive)
        {
            await ConsumptionControl.OnMaterialConstraintValueChanged(eventArgs);
        }
    }

    public void OnConsolidatedMaterialConstraintValueEdited()
    {
        // No IsInitialized guard here. The overview is notified after the consumption control, and
        // only when it exists.
        ConsumptionControl.OnConsolidatedMaterialConstraintValueEdited();
        ConsumptionOverviewControl?.OnConsolidatedMaterialConstraintValueEdited();
    }

    public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper)
    {
        // The helper is passed through as given rather than the stored _viewModelHelper.
        await ConsumptionControl.ShowOptimizationParametricsWizard(viewModelHelper);
    }
}
