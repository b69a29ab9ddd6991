/*
 * Drives the materials area of a multiblend recipe editor. It builds one shared materials
 * controller and eight tab view models: consumption, market, stock, contract stock, contract, bin
 * allocation, overview and position monitor. Consumption is always added to Items, and each other
 * tab is added only when the template's tab usages make it visible. Visibility flags are computed
 * once in the constructor and decide both the tab order and which tab models receive each incoming
 * event. The site and dimension filters are cached here so the optimization-parametrics flow can
 * pass them to the controller. That flow picks an argument from the active tab, checks it locally
 * and through a shared server function, and then opens a two-page wizard.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Consumption;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.ContractStock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Market;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Materials.Stock;
using Bestmix.Frontend.ViewModels.Main.Multiblend.SharedState;
using Bestmix.Frontend.ViewModels.Wizard.ParametricsPages.Multiblend.Optimization;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials;

public class RecipeMultiblendMaterialsViewModel : EditViewModelPartBase<RecipeMultiblend>
{
    /// <summary>
    /// Consumption is added to Items first and without any condition, so it always sits at index 0.
    /// DetermineTabIndexes therefore starts numbering the optional tabs at 1.
    /// </summary>
    private const int TabIndexConsumption = 0;
    /// <summary>
    /// Supplies the project template, the per-user template keys and shared-function execution to
    /// the constructor. Solver options for the parametrics shared state are also read through it.
    /// </summary>
    private readonly RecipeMultiblendViewModelHelper _viewModelHelper;
    /// <summary>
    /// Every concrete tab model is built once in the constructor, whether or not its tab is shown.
    /// Each is then exposed through the matching interface-typed property below.
    /// </summary>
    private readonly MultiblendMaterialsConsumptionControlViewModel _materialsConsumptionControl;
    private readonly MultiblendMaterialsMarketWrapperViewModel _materialsMarketControl;
    private readonly MultiblendMaterialsStockWrapperViewModel _materialsStockControl;
    private readonly MultiblendMaterialsContractStockWrapperViewModel _materialsContractStockControl;
    private readonly MultiblendMaterialsContractControlViewModel _materialsContractControl;
    private readonly MultiblendMaterialsBinAllocationControlViewModel _materialsBinAllocationControl;
    private readonly MultiblendMaterialsOverviewControlViewModel _materialsOverviewControl;
    private readonly MultiblendMaterialsPositionMonitorControlViewModel _materialsPositionMonitorControl;

    /// <summary>
    /// Stays null until OnInitialized fetches it, because the user settings service is read there
    /// rather than in the constructor.
    /// </summary>
    private IControlUserSetting _layoutControlUserSetting;
    private RecipeMultiblendExtraInformationViewModel _extraInformationViewModel;
    /// <summary>
    /// Backing field for the controller created in the constructor. The same controller is handed
    /// to every tab model, which is how the tabs share material state.
    /// </summary>
    private IMultiblendMaterialsController _materialsController;
    private IMultiblendMaterialsConsumptionControlViewModel _materialsConsumptionControlRef;

    private IMultiblendMaterialsMarketWrapperViewModel _materialsMarketControlRef;

    private IMultiblendMaterialsStockWrapperViewModel _materialsStockControlRef;

    private IMultiblendMaterialsContractStockWrapperViewModel _materialsContractStockControlRef;
    private IMultiblendMaterialsContractControlViewModel _materialsContractControlRef;
    private IMultiblendMaterialsBinAllocationControlViewModel _materialsBinAllocationControlRef;
    private IMultiblendMaterialsOverviewControlViewModel _materialsOverviewControlRef;
    private IMultiblendMaterialsPositionMonitorControlViewModel _materialsPositionMonitorControlRef;
    /// <summary>
    /// Index of the selected tab within Items. The global-constraint handler compares it with
    /// TabIndexOverview to decide how the overview is told about a change.
    /// </summary>
    private int _selectedMaterialsTabIndex;
    private bool _solutionAvailable;
    /// <summary>
    /// Holds the last site passed to OnAfterSiteFilterSelected. A value of -1 is handled as the
    /// global site by the parametrics checks and by the site lookup for the wizard.
    /// </summary>
    private int _formulaSiteIdForFilter;
    private int _dimensionIdForFilter;

    /// <summary>
    /// showRootMinMaxColumns and rootMinMaxEditable are only passed through to the consumption tab
    /// model. Every other setting comes from the helper's project template, the application
    /// settings or a working data set.
    /// </summary>
    public RecipeMultiblendMaterialsViewModel(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendExtraInformationViewModel extraInformationViewModel, bool showRootMinMaxColumns, bool rootMinMaxEditable)
    {
        _viewModelHelper = viewModelHelper;
        ExtraInformationViewModel = extraInformationViewModel;

        LayoutControlUserSettingKey = UserSettingKey.Multiblend_Materials_LayoutControl;

        // Two separate WorkingDataSet instances are created. workingDataSet is read only for the
        // swing flag, while the second instance is handed to the controller.
        var applicationSettings = new ApplicationSettings(ClientContext);
        var workingDataSet = new WorkingDataSet(ClientContext);
        var referenceExternalConstraintId = applicationSettings.ReferenceExternalConstraintId;

        var optimizationMultiblendCalculateMaterialDetailsAtSolutionForSumTabs = new WorkingDataSet(ClientContext);
        // The controller must be assigned through the property before any tab model is built,
        // because each constructor below receives MaterialsController. Moving this line later
        // would pass null to all of them. The controller also receives this view model itself.
        MaterialsController = new MultiblendMaterialsController(this, viewModelHelper, referenceExternalConstraintId, optimizationMultiblendCalculateMaterialDetailsAtSolutionForSumTabs);

        // The template's apply flags are nullable, and an unset value counts as false.
        // applyTransfer goes to the consumption, market, stock and contract-stock models; the
        // other three go only to the position monitor.
        var applyStock = _viewModelHelper.ProjectTemplate.ApplyStock ?? false;
        var applyContractStock = _viewModelHelper.ProjectTemplate.ApplyContractStock ?? false;
        var applyContract = _viewModelHelper.ProjectTemplate.ApplyContract ?? false;
        var applyTransfer = _viewModelHelper.ProjectTemplate.ApplyTransfer ?? false;

        // Both compare flags also count as false when unset. They are forwarded to several tab
        // models, and the contract model receives only the previous-solution flag.
        var compareWithProductionSettingOn = _viewModelHelper.ProjectTemplate.CompareWithProduction ?? false;
        var comparePreviousSolutionSettingOn = _viewModelHelper.ProjectTemplate.CompareWithPreviousSolution ?? false;
        // Swing columns need two conditions: the working data set must report swing as enabled,
        // and the template's named apply-swing setting must resolve to true. If either is false
        // the flag is false.
        var showSwingColumns = workingDataSet.SwingEnabled() && BestmixApplySwingConstraintsSetting.ApplySwingConstraints(_viewModelHelper.ProjectTemplate.ApplySwingConstraintsSettingName);
        // All three project-type checks read the same ProjectTypeName. IsMultiDimension and
        // IsBatchProject are kept as get-only properties, while isMultiSite lives only inside the
        // constructor.
        var isMultiSite = BestmixFormulaProjectSpecificType.IsMultiSiteType(_viewModelHelper.ProjectTemplate.ProjectTypeName);
        (IsMultiDimension, IsBatchProject) = (BestmixFormulaProjectSpecificType.IsMultiDimensionType(_viewModelHelper.ProjectTemplate.ProjectTypeName), BestmixFormulaProjectSpecificType.IsBatchProjectType(_viewModelHelper.ProjectTemplate.ProjectTypeName));

        // The helper returns one usage object per tab. Because the visibility flags derived from
        // them are get-only and set here, a tab's visibility never changes after construction.
        var tabsUsages = viewModelHelper.MaterialsTabsUsages();
        ConsumptionUsage = tabsUsages.ConsumptionUsage;
        MarketUsage = tabsUsages.MarketUsage;
        StockUsage = tabsUsages.StockUsage;
        ContractStockUsage = tabsUsages.ContractStockUsage;
        ContractUsage = tabsUsages.ContractUsage;
        BinAllocationUsage = tabsUsages.BinAllocationUsage;
        OverviewUsage = tabsUsages.OverviewUsage;
        PositionMonitorUsage = tabsUsages.PositionMonitorUsage;
        // This flag is passed only to the overview tab model.
        var hasMultipleGlobalConstraintTypes = tabsUsages.HasMultipleGlobalConstraintTypes;

        // Consumption has no visibility flag because it is always shown. These seven flags gate
        // the Items.Add calls below and every broadcast method in the class.
        IsMarketVisible = MarketUsage.IsVisible();
        IsStockVisible = StockUsage.IsVisible();
        IsContractStockVisible = ContractStockUsage.IsVisible();
        IsContractVisible = ContractUsage.IsVisible();
        IsBinAllocationVisible = BinAllocationUsage.IsVisible();
        IsOverviewVisible = OverviewUsage.IsVisible();
        IsPositionMonitorVisible = PositionMonitorUsage.IsVisible();

        // The indexes are derived from the same flags, in the same order as the Items.Add calls
        // further down, so they match positions in Items. For example, with only Stock and
        // Overview visible, Stock gets 1, Overview gets 2 and the other five get -1.
        var tabIndexes = DetermineTabIndexes(IsMarketVisible, IsStockVisible, IsContractStockVisible, IsContractVisible, IsBinAllocationVisible, IsOverviewVisible, IsPositionMonitorVisible);
        (TabIndexMarket, TabIndexStock, TabIndexContractStock, TabIndexContract, TabIndexBinAllocation, TabIndexOverview, TabIndexPositionMonitor) = (tabIndexes.Market, tabIndexes.Stock, tabIndexes.ContractStock, tabIndexes.Contract, tabIndexes.BinAllocation, tabIndexes.Overview, tabIndexes.TabIndexPositionMonitor);

        // Besides the market visibility and all project-type flags, the consumption model gets one
        // combined flag. It is true when either the stock tab or the contract-stock tab is
        // visible.
        _materialsConsumptionControl = new MultiblendMaterialsConsumptionControlViewModel(
            MaterialsController,
            _viewModelHelper,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_ViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_MaterialsGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_LayoutControl),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_MaterialDetailPerRecipeGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_MaterialDetailPerSiteGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_MaterialDetailTransferGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Consumption_MaterialDetailTransferViewFilter),
            compareWithProductionSettingOn,
            comparePreviousSolutionSettingOn,
            showSwingColumns,
            ConsumptionUsage,
            IsMarketVisible,
            IsStockVisible || IsContractStockVisible,
            IsBatchProject,
            IsMultiDimension,
            isMultiSite,
            applyTransfer,
            showRootMinMaxColumns,
            rootMinMaxEditable);

        // The market, stock and contract-stock wrappers are built the same way. Each takes six
        // user template keys (view filter, grid, per-site detail grid, transfer grid, transfer
        // view filter, layout), followed by the same five flags.
        _materialsMarketControl = new MultiblendMaterialsMarketWrapperViewModel(
            MaterialsController,
            _viewModelHelper,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Market_ViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Market_Grid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Market_MaterialDetailPerSiteGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Market_MaterialDetailTransferGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Market_MaterialDetailTransferViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Market_LayoutControl),
            compareWithProductionSettingOn,
            comparePreviousSolutionSettingOn,
            IsMultiDimension,
            isMultiSite,
            applyTransfer);
        _materialsStockControl = new MultiblendMaterialsStockWrapperViewModel(
            MaterialsController,
            _viewModelHelper,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Stock_ViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Stock_Grid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Stock_MaterialDetailPerSiteGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Stock_MaterialDetailTransferGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Stock_MaterialDetailTransferViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Stock_LayoutControl),
            compareWithProductionSettingOn,
            comparePreviousSolutionSettingOn,
            IsMultiDimension,
            isMultiSite,
            applyTransfer);
        _materialsContractStockControl = new MultiblendMaterialsContractStockWrapperViewModel(
            MaterialsController,
            _viewModelHelper,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_ContractStock_ViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_ContractStock_Grid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_ContractStock_MaterialDetailPerSiteGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_ContractStock_MaterialDetailTransferGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_ContractStock_MaterialDetailTransferViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_ContractStock_LayoutControl),
            compareWithProductionSettingOn,
            comparePreviousSolutionSettingOn,
            IsMultiDimension,
            isMultiSite,
            applyTransfer);
        // The contract model takes no helper, no transfer flag and no production comparison flag,
        // only the previous-solution and multi-site flags.
        _materialsContractControl = new MultiblendMaterialsContractControlViewModel(
            MaterialsController,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Contract_ViewFilter),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Contract_Grid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Contract_DetailPerSiteGrid),
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Contract_LayoutControl),
            comparePreviousSolutionSettingOn,
            isMultiSite);
        // Bin allocation gets a single grid key and only the compare-with-production flag.
        _materialsBinAllocationControl = new MultiblendMaterialsBinAllocationControlViewModel(
            MaterialsController,
            _viewModelHelper,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_BinAllocations_Grid),
            compareWithProductionSettingOn);
        // The overview model needs no helper; it takes the multiple-global-constraint-types flag
        // and the multi-dimension flag.
        _materialsOverviewControl = new MultiblendMaterialsOverviewControlViewModel(MaterialsController, _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_Overview_Grid), hasMultipleGlobalConstraintTypes, IsMultiDimension);
        // The position monitor is the only model given the stock, contract-stock and contract
        // apply flags.
        _materialsPositionMonitorControl = new MultiblendMaterialsPositionMonitorControlViewModel(
            MaterialsController,
            _viewModelHelper.GetOrCreateUserTemplateKey(UserSettingKey.Multiblend_Materials_PositionMonitor_Grid),
            applyStock,
            applyContractStock,
            applyContract);

        // Consumption
        Items.Add(_materialsConsumptionControl);

        // Market
        if (IsMarketVisible)
        {
            // Optional tabs are added in the fixed order Market, Stock, ContractStock, Contract,
            // BinAllocation, Overview, PositionMonitor. DetermineTabIndexes assumes exactly this
            // order, so reordering one without the other misaligns the tab indexes.
            Items.Add(_materialsMarketControl);
        }

        // Stock
        if (IsStockVisible)
        {
            Items.Add(_materialsStockControl);
        }

        // ContractStock
        if (IsContractStockVisible)
        {
            Items.Add(_materialsContractStockControl);
        }

        // Contract
        if (IsContractVisible)
        {
            Items.Add(_materialsContractControl);
        }

        // BinAllocations
        if (IsBinAllocationVisible)
        {
            Items.Add(_materialsBinAllocationControl);
        }

        // Overview
        if (IsOverviewVisible)
        {
            Items.Add(_materialsOverviewControl);
        }

        // PositionMonitor
        if (IsPositionMonitorVisible)
        {
            Items.Add(_materialsPositionMonitorControl);
        }

        // Consumption starts as both the active item and the selected tab, using the constant
        // index 0.
        ActiveItem = _materialsConsumptionControl;
        // The interface-typed properties are filled from the concrete fields, and all broadcast
        // methods call through these properties. Hidden tabs still get a non-null reference here,
        // so code that skips the visibility check still reaches a real object.
        MaterialsConsumptionControl = _materialsConsumptionControl;
        MaterialsMarketControl = _materialsMarketControl;
        MaterialsStockControl = _materialsStockControl;
        MaterialsContractStockControl = _materialsContractStockControl;
        MaterialsContractControl = _materialsContractControl;
        MaterialsBinAllocationControl = _materialsBinAllocationControl;
        MaterialsOverviewControl = _materialsOverviewControl;
        MaterialsPositionMonitorControl = _materialsPositionMonitorControl;
        SelectedMaterialsTabIndex = TabIndexConsumption;
    }

    #region Controls

    /// <summary>
    /// Assigned once in the constructor. OnInitialized turns it into a per-user template key and
    /// loads the setting stored under it.
    /// </summary>
    public NorrorelUserSettingKey LayoutControlUserSettingKey { get; }

    /// <summary>
    /// Like every setter in this class, it returns early on an equal value, so PropertyChanged
    /// fires only on a real change.
    /// </summary>
    public IControlUserSetting LayoutControlUserSetting
    {
        get => _layoutControlUserSetting;
        set
        {
            if (Equals(_layoutControlUserSetting, value))
            {
                return;
            }

            _layoutControlUserSetting = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Assigned once in the constructor from the instance the caller passes in.
    /// </summary>
    public RecipeMultiblendExtraInformationViewModel ExtraInformationViewModel
    {
        get => _extraInformationViewModel;
        set
        {
            if (Equals(_extraInformationViewModel, value))
            {
                return;
            }

            _extraInformationViewModel = value;
            OnPropertyChanged();
        }
    }

    #endregion

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Materials;

    /// <summary>
    /// The setter is private, and only the constructor assigns it.
    /// </summary>
    public IMultiblendMaterialsController MaterialsController
    {
        get => _materialsController;
        private set
        {
            if (Equals(_materialsController, value))
            {
                return;
            }

            _materialsController = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The broadcast methods read this property and its siblings; their private setters are used
    /// only by the constructor.
    /// </summary>
    public IMultiblendMaterialsConsumptionControlViewModel MaterialsConsumptionControl
    {
        get => _materialsConsumptionControlRef;
        private set
        {
            if (Equals(_materialsConsumptionControlRef, value))
            {
                return;
            }

            _materialsConsumptionControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsMarketWrapperViewModel MaterialsMarketControl
    {
        get => _materialsMarketControlRef;
        private set
        {
            if (Equals(_materialsMarketControlRef, value))
            {
                return;
            }

            _materialsMarketControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsStockWrapperViewModel MaterialsStockControl
    {
        get => _materialsStockControlRef;
        private set
        {
            if (Equals(_materialsStockControlRef, value))
            {
                return;
            }

            _materialsStockControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsContractStockWrapperViewModel MaterialsContractStockControl
    {
        get => _materialsContractStockControlRef;
        private set
        {
            if (Equals(_materialsContractStockControlRef, value))
            {
                return;
            }

            _materialsContractStockControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsContractControlViewModel MaterialsContractControl
    {
        get => _materialsContractControlRef;
        private set
        {
            if (Equals(_materialsContractControlRef, value))
            {
                return;
            }

            _materialsContractControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsBinAllocationControlViewModel MaterialsBinAllocationControl
    {
        get => _materialsBinAllocationControlRef;
        private set
        {
            if (Equals(_materialsBinAllocationControlRef, value))
            {
                return;
            }

            _materialsBinAllocationControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsOverviewControlViewModel MaterialsOverviewControl
    {
        get => _materialsOverviewControlRef;
        private set
        {
            if (Equals(_materialsOverviewControlRef, value))
            {
                return;
            }

            _materialsOverviewControlRef = value;
            OnPropertyChanged();
        }
    }

    public IMultiblendMaterialsPositionMonitorControlViewModel MaterialsPositionMonitorControl
    {
        get => _materialsPositionMonitorControlRef;
        private set
        {
            if (Equals(_materialsPositionMonitorControlRef, value))
            {
                return;
            }

            _materialsPositionMonitorControlRef = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The setter is public and only raises PropertyChanged. The global-constraint handler reads
    /// this value to tell whether the overview tab is the one currently selected.
    /// </summary>
    public int SelectedMaterialsTabIndex
    {
        get => _selectedMaterialsTabIndex;
        set
        {
            if (_selectedMaterialsTabIndex == value)
            {
                return;
            }

            _selectedMaterialsTabIndex = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Changed only by SolutionAvailabilityChanged.
    /// </summary>
    public bool SolutionAvailable
    {
        get => _solutionAvailable;
        private set
        {
            if (_solutionAvailable == value)
            {
                return;
            }

            _solutionAvailable = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Both flags are set once in the constructor from the template's project type name.
    /// </summary>
    public bool IsBatchProject { get; }

    public bool IsMultiDimension { get; }

    /// <summary>
    /// OnAfterSiteFilterSelected writes this before the tabs are notified. It is read by the
    /// parametrics entry point, by the wizard's site lookup and by the global shared state.
    /// </summary>
    public int FormulaSiteIdForFilter
    {
        get => _formulaSiteIdForFilter;
        set
        {
            if (_formulaSiteIdForFilter == value)
            {
                return;
            }

            _formulaSiteIdForFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// OnAfterDimensionFilterSelected writes this. It is passed to the controller when parametrics
    /// arguments are built for the consumption and market tabs.
    /// </summary>
    public int DimensionIdForFilter
    {
        get => _dimensionIdForFilter;
        set
        {
            if (_dimensionIdForFilter == value)
            {
                return;
            }

            _dimensionIdForFilter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// ConsumptionUsage, MarketUsage and PositionMonitorUsage are also queried after construction.
    /// The price and global-constraint handlers use them to decide which tab model takes an update.
    /// </summary>
    public RecipeMultiblendMaterialTabUsage ConsumptionUsage { get; }

    public RecipeMultiblendMaterialTabUsage MarketUsage { get; }

    public bool IsMarketVisible { get; }

    public RecipeMultiblendMaterialTabUsage StockUsage { get; }

    public bool IsStockVisible { get; }

    public RecipeMultiblendMaterialTabUsage ContractUsage { get; }

    public bool IsContractVisible { get; }

    public RecipeMultiblendMaterialTabUsage ContractStockUsage { get; }

    public bool IsContractStockVisible { get; }

    public RecipeMultiblendMaterialTabUsage BinAllocationUsage { get; }

    public bool IsBinAllocationVisible { get; }

    public RecipeMultiblendMaterialTabUsage OverviewUsage { get; }

    public bool IsOverviewVisible { get; }

    public RecipeMultiblendMaterialTabUsage PositionMonitorUsage { get; }

    public bool IsPositionMonitorVisible { get; }

    /// <summary>
    /// These are positions in Items, and a hidden tab holds -1. TabIndexOverview is compared with
    /// SelectedMaterialsTabIndex in the global-constraint handler.
    /// </summary>
    private int TabIndexMarket { get; }

    private int TabIndexStock { get; }

    private int TabIndexContractStock { get; }

    private int TabIndexContract { get; }

    private int TabIndexBinAllocation { get; }

    private int TabIndexOverview { get; }

    private int TabIndexPositionMonitor { get; }

    /// <summary>
    /// indexTab starts at 1. Each visible tab takes the current value and then increments it, while
    /// a hidden tab keeps -1. For example, Market visible, Stock hidden, ContractStock visible,
    /// Contract hidden, BinAllocation hidden, Overview visible and PositionMonitor visible give 1,
    /// -1, 2, -1, -1, 3, 4.
    /// </summary>
    private static (int Market, int Stock, int ContractStock, int Contract, int BinAllocation, int Overview, int TabIndexPositionMonitor) DetermineTabIndexes(bool isMarketVisible, bool isStockVisible, bool isContractStockVisible, bool isContractVisible, bool isBinAllocationVisible, bool isOverviewVisible, bool isPositionMonitorVisible)
    {
        // A value of -1 marks a tab that has no position in Items.
        const int noIndex = -1;
        int indexResultTabIndexMarket = noIndex, indexResultTabIndexStock = noIndex, indexResultTabIndexContractStock = noIndex, indexResultTabIndexContract = noIndex, indexResultTabIndexBinAllocation = noIndex, indexResultTabIndexOverview = noIndex, indexResultTabIndexPositionMonitor = noIndex;

        // Numbering starts at 1 because index 0 belongs to consumption.
        var indexTab = 1;

        // Market
        if (isMarketVisible)
        {
            indexResultTabIndexMarket = indexTab++;
        }

        // Stock
        if (isStockVisible)
        {
            indexResultTabIndexStock = indexTab++;
        }

        // ContractStock
        if (isContractStockVisible)
        {
            indexResultTabIndexContractStock = indexTab++;
        }

        // Contract
        if (isContractVisible)
        {
            indexResultTabIndexContract = indexTab++;
        }

        // BinAllocations
        if (isBinAllocationVisible)
        {
            indexResultTabIndexBinAllocation = indexTab++;
        }

        // Overview
        if (isOverviewVisible)
        {
            indexResultTabIndexOverview = indexTab++;
        }

        // PositionMonitor
        if (isPositionMonitorVisible)
        {
            indexResultTabIndexPositionMonitor = indexTab++;
        }

        // The tuple order must match the destructuring in the constructor, which assigns the
        // elements to the tab index properties by position.
        return (indexResultTabIndexMarket, indexResultTabIndexStock, indexResultTabIndexContractStock, indexResultTabIndexContract, indexResultTabIndexBinAllocation, indexResultTabIndexOverview, indexResultTabIndexPositionMonitor);
    }

    /// <summary>
    /// Base initialization runs first. The layout setting is then fetched, or created, under the
    /// helper's per-user template key for LayoutControlUserSettingKey.
    /// </summary>
    public override async Task OnInitialized()
    {
        await base.OnInitialized();
        LayoutControlUserSetting = UserSettingsService.Controls.GetOrCreateUserSetting(_viewModelHelper.GetOrCreateUserTemplateKey(LayoutControlUserSettingKey));
    }

    /// <summary>
    /// After the base refresh, the shared controller refreshes synchronously first. Each visible
    /// tab model then refreshes one after another in tab order, and each await completes before the
    /// next tab starts. Hidden tab models are skipped even though they exist. There is no
    /// IsInitialized guard here.
    /// </summary>
    protected override async Task OnAfterEntityRefresh()
    {
        await base.OnAfterEntityRefresh();
        MaterialsController.OnAfterEntityRefresh();

        await MaterialsConsumptionControl.OnAfterEntityRefresh();

        if (IsMarketVisible)
        {
            await MaterialsMarketControl.OnAfterEntityRefresh();
        }

        if (IsStockVisible)
        {
            await MaterialsStockControl.OnAfterEntityRefresh();
        }

        if (IsContractStockVisible)
        {
            await MaterialsContractStockControl.OnAfterEntityRefresh();
        }

        if (IsContractVisible)
        {
            await MaterialsContractControl.OnAfterEntityRefresh();
        }

        if (IsBinAllocationVisible)
        {
            await MaterialsBinAllocationControl.OnAfterEntityRefresh();
        }

        if (IsOverviewVisible)
        {
            await MaterialsOverviewControl.OnAfterEntityRefresh();
        }

        if (IsPositionMonitorVisible)
        {
            await MaterialsPositionMonitorControl.OnAfterEntityRefresh();
        }
    }

    /// <summary>
    /// Stores the flag first, then forwards it to consumption and to the visible market, stock,
    /// contract-stock, contract and position-monitor models. Bin allocation and overview are not
    /// passed the flag. This runs even before initialization.
    /// </summary>
    public async Task SolutionAvailabilityChanged(bool available)
    {
        SolutionAvailable = available;

        await MaterialsConsumptionControl.SolutionAvailabilityChanged(available);

        if (IsMarketVisible)
        {
            await MaterialsMarketControl.SolutionAvailabilityChanged(available);
        }

        if (IsStockVisible)
        {
            await MaterialsStockControl.SolutionAvailabilityChanged(available);
        }

        if (IsContractStockVisible)
        {
            await MaterialsContractStockControl.SolutionAvailabilityChanged(available);
        }

        if (IsContractVisible)
        {
            await MaterialsContractControl.SolutionAvailabilityChanged(available);
        }

        if (IsPositionMonitorVisible)
        {
            await MaterialsPositionMonitorControl.SolutionAvailabilityChanged(available);
        }
    }

    /// <summary>
    /// Stores the site before any tab reacts, so FormulaSiteIdForFilter is already current while
    /// they run. The overview is the one visible tab that is not notified.
    /// </summary>
    public async Task OnAfterSiteFilterSelected(int siteId)
    {
        FormulaSiteIdForFilter = siteId;

        await MaterialsConsumptionControl.OnAfterSiteFilterSelected(siteId);

        if (IsMarketVisible)
        {
            await MaterialsMarketControl.OnAfterSiteFilterSelected(siteId);
        }

        if (IsStockVisible)
        {
            await MaterialsStockControl.OnAfterSiteFilterSelected(siteId);
        }

        if (IsContractStockVisible)
        {
            await MaterialsContractStockControl.OnAfterSiteFilterSelected(siteId);
        }

        if (IsContractVisible)
        {
            await MaterialsContractControl.OnAfterSiteFilterSelected(siteId);
        }

        if (IsBinAllocationVisible)
        {
            await MaterialsBinAllocationControl.OnAfterSiteFilterSelected(siteId);
        }

        if (IsPositionMonitorVisible)
        {
            await MaterialsPositionMonitorControl.OnAfterSiteFilterSelected(siteId);
        }
    }

    /// <summary>
    /// Follows the same pattern for the dimension filter, except that the contract and overview
    /// models are not notified.
    /// </summary>
    public async Task OnAfterDimensionFilterSelected(int dimensionId)
    {
        DimensionIdForFilter = dimensionId;

        await MaterialsConsumptionControl.OnAfterDimensionFilterSelected(dimensionId);

        if (IsMarketVisible)
        {
            await MaterialsMarketControl.OnAfterDimensionFilterSelected(dimensionId);
        }

        if (IsStockVisible)
        {
            await MaterialsStockControl.OnAfterDimensionFilterSelected(dimensionId);
        }

        if (IsContractStockVisible)
        {
            await MaterialsContractStockControl.OnAfterDimensionFilterSelected(dimensionId);
        }

        if (IsBinAllocationVisible)
        {
            await MaterialsBinAllocationControl.OnAfterDimensionFilterSelected(dimensionId);
        }

        if (IsPositionMonitorVisible)
        {
            await MaterialsPositionMonitorControl.OnAfterDimensionFilterSelected(dimensionId);
        }
    }

    /// <summary>
    /// Forwards dimension changes to consumption and then to the visible tabs in tab order, without
    /// an IsInitialized guard. The overview is not included.
    /// </summary>
    public async Task OnAfterDimensionChange()
    {
        await MaterialsConsumptionControl.OnAfterDimensionChange();

        if (IsMarketVisible)
        {
            await MaterialsMarketControl.OnAfterDimensionChange();
        }

        if (IsStockVisible)
        {
            await MaterialsStockControl.OnAfterDimensionChange();
        }

        if (IsContractStockVisible)
        {
            await MaterialsContractStockControl.OnAfterDimensionChange();
        }

        if (IsContractVisible)
        {
            throw new NotImplementedException("Contract for ProjectType MultiDimension");
        }

        if (IsBinAllocationVisible)
        {
            await MaterialsBinAllocationControl.OnAfterDimensionChange();
        }

        if (IsPositionMonitorVisible)
        {
            await MaterialsPositionMonitorControl.OnAfterDimensionChange();
        }
    }

    /// <summary>
    /// Like most handlers below, this returns without touching any tab until the base reports
    /// initialization. The calls are synchronous, and bin allocation and overview are not included.
    /// </summary>
    public void OnAfterBatchWeightChanged()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.OnAfterBatchWeightChanged();

        if (IsMarketVisible)
        {
            MaterialsMarketControl.OnAfterBatchWeightChanged();
        }

        if (IsStockVisible)
        {
            MaterialsStockControl.OnAfterBatchWeightChanged();
        }

        if (IsContractStockVisible)
        {
            MaterialsContractStockControl.OnAfterBatchWeightChanged();
        }

        if (IsContractVisible)
        {
            MaterialsContractControl.OnAfterBatchWeightChanged();
        }

        if (IsPositionMonitorVisible)
        {
            MaterialsPositionMonitorControl.OnAfterBatchWeightChanged();
        }
    }

    /// <summary>
    /// A forecast change only clears the consumption tab's sum extrema. Formula changes and
    /// production optimization type changes below do the same.
    /// </summary>
    public void OnAfterForecastChanged()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.ClearSumExtrema();
    }

    public void OnAfterFormulasChanged()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.ClearSumExtrema();
    }

    public void OnFormulaOptimizationTypeProductionChanged()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.ClearSumExtrema();
    }

    /// <summary>
    /// Forwards only to the market model, which is reached even when the market tab is hidden
    /// because the model always exists.
    /// </summary>
    public async Task OnAfterMaterialMarketPriceValueChanged(NorrorelTypedId materialTypedId, int siteId, int? mappedDimensionId)
    {
        if (IsInitialized == false)
        {
            return;
        }

        await MaterialsMarketControl.OnAfterMaterialMarketPriceValueChanged(materialTypedId, siteId, mappedDimensionId);
    }

    /// <summary>
    /// Marks each visible tab model to reload when it is next activated, instead of reloading it
    /// now.
    /// </summary>
    public void RefreshOnNextActivate()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.RefreshOnNextActivate();

        if (IsMarketVisible)
        {
            MaterialsMarketControl.RefreshOnNextActivate();
        }

        if (IsStockVisible)
        {
            MaterialsStockControl.RefreshOnNextActivate();
        }

        if (IsContractStockVisible)
        {
            MaterialsContractStockControl.RefreshOnNextActivate();
        }

        if (IsContractVisible)
        {
            MaterialsContractControl.RefreshOnNextActivate();
        }

        if (IsBinAllocationVisible)
        {
            MaterialsBinAllocationControl.RefreshOnNextActivate();
        }

        if (IsOverviewVisible)
        {
            MaterialsOverviewControl.RefreshOnNextActivate();
        }

        if (IsPositionMonitorVisible)
        {
            MaterialsPositionMonitorControl.RefreshOnNextActivate();
        }
    }

    /// <summary>
    /// Material constraint type, constraint value and swing-active changes concern only the
    /// consumption tab.
    /// </summary>
    public void OnMaterialConstraintTypeChanged(MaterialConstraintTypeChangedEventArgs eventArgs)
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.OnMaterialConstraintTypeChanged(eventArgs);
    }

    /// <summary>
    /// Like the type handler above, value edits are dropped before initialization and then passed
    /// to consumption as they are.
    /// </summary>
    public void OnMaterialConstraintValueChanged(MaterialConstraintValueChangedEventArgs eventArgs)
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.OnMaterialConstraintValueChanged(eventArgs);
    }

    public void OnMaterialSwingActiveValueChanged(MaterialSwingActiveValueChangedEventArgs eventArgs)
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.OnMaterialSwingActiveValueChanged(eventArgs);
    }

    /// <summary>
    /// Routes by comparing the constraint type's Name with member names through nameof. After the
    /// switch, the overview is brought up to date according to which tab is selected.
    /// </summary>
    public void OnGlobalMaterialConstraintValueChanged(MultiblendGlobalConstraintType constraintType, string globalConstraintDomainKey, string eventSourceName)
    {
        if (IsInitialized == false)
        {
            return;
        }

        switch (constraintType.Name)
        {
            case nameof(MultiblendGlobalConstraintType.Consumption):
                MaterialsConsumptionControl.OnGlobalMaterialConsumptionConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                break;
            case nameof(MultiblendGlobalConstraintType.Market):
                // A market constraint edit goes to whichever tab plays the market role.
                // Consumption is chosen when its usage is market; otherwise the market tab is
                // chosen when its usage is market.
                if (ConsumptionUsage.IsMarket())
                {
                    MaterialsConsumptionControl.OnGlobalMaterialMarketConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                }
                else if (MarketUsage.IsMarket())
                {
                    MaterialsMarketControl.OnGlobalMaterialMarketConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                }
                else
                {
                    throw new NotImplementedException("RecipeMultiblendMaterialTabUsage for Market");
                }

                break;
            // Stock and contract-stock edits go straight to their own models, with no visibility
            // check.
            case nameof(MultiblendGlobalConstraintType.Stock):
                MaterialsStockControl.OnGlobalMaterialStockConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                break;
            case nameof(MultiblendGlobalConstraintType.ContractStock):
                MaterialsContractStockControl.OnGlobalMaterialContractStockConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                break;
            // Contract agreement and contract option edits both go to the contract model.
            case nameof(MultiblendGlobalConstraintType.ContractAgreement):
            case nameof(MultiblendGlobalConstraintType.ContractOption):
                MaterialsContractControl.OnGlobalMaterialContractConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                break;
            case nameof(MultiblendGlobalConstraintType.Transfer):
                // When the source name is exactly "ConsumptionTransfer", the market, stock and
                // contract-stock models are notified and consumption is not. Any other source
                // notifies only consumption.
                if (eventSourceName == "ConsumptionTransfer")
                {
                    MaterialsMarketControl.OnGlobalMaterialMarketConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                    MaterialsStockControl.OnGlobalMaterialStockConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                    MaterialsContractStockControl.OnGlobalMaterialContractStockConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                }
                else
                {
                    MaterialsConsumptionControl.OnGlobalMaterialConsumptionConstraintValueChanged(eventSourceName, globalConstraintDomainKey);
                }

                break;
            // A bin allocation edit needs no call in the switch. It is only acted on below, and
            // only while the overview tab is selected.
            case nameof(MultiblendGlobalConstraintType.BinAllocation):
                break;
            default:
                throw new NotImplementedException($"MultiblendGlobalConstraintType {constraintType.Name}");
        }

        // If the overview is the selected tab, a bin allocation change also goes to the bin
        // allocation model, and the overview is marked to reload on its next activation. Otherwise
        // a visible overview is told about the change directly.
        if (SelectedMaterialsTabIndex == TabIndexOverview)
        {
            if (constraintType.Name == MultiblendGlobalConstraintType.BinAllocation.Name)
            {
                MaterialsBinAllocationControl.OnGlobalMaterialBinAlloationConstraintChanged();
            }

            MaterialsOverviewControl.RefreshOnNextActivate();
        }
        else if (IsOverviewVisible)
        {
            MaterialsOverviewControl.OnGlobalMaterialConstraintValueChanged();
        }
    }

    /// <summary>
    /// The market model always receives the event args. Consumption either takes the args directly
    /// when its usage is market, or reloads its prices when the market tab's usage is market. The
    /// position monitor reloads prices when its usage is position monitor.
    /// </summary>
    public async Task OnMaterialsMarketPriceValueChanged(GlobalMaterialMarketPriceValueEditedEventArgs eventArgs)
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsMarketControl.OnMaterialsMarketPriceValueChanged(eventArgs);

        if (ConsumptionUsage.IsMarket())
        {
            MaterialsConsumptionControl.OnMaterialsMarketPriceValueChanged(eventArgs);
        }
        else if (MarketUsage.IsMarket())
        {
            await MaterialsConsumptionControl.ApplyMaterialPrices();
        }

        if (PositionMonitorUsage.IsPositionMonitor())
        {
            await MaterialsPositionMonitorControl.ApplyMaterialPrices();
        }
    }

    /// <summary>
    /// The stock model always receives the args. Consumption reloads its prices only when its usage
    /// is consumption, and the position monitor reloads when its usage is position monitor.
    /// </summary>
    public async Task OnMaterialsStockPriceValueChanged(GlobalMaterialStockPriceValueEditedEventArgs eventArgs)
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsStockControl.OnMaterialsStockPriceValueChanged(eventArgs);

        if (ConsumptionUsage.IsConsumption())
        {
            await MaterialsConsumptionControl.ApplyMaterialPrices();
        }

        if (PositionMonitorUsage.IsPositionMonitor())
        {
            await MaterialsPositionMonitorControl.ApplyMaterialPrices();
        }
    }

    /// <summary>
    /// Same routing as the stock price handler, applied to the contract-stock model.
    /// </summary>
    public async Task OnMaterialsContractStockPriceValueChanged(GlobalMaterialContractStockPriceValueEditedEventArgs eventArgs)
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsContractStockControl.OnMaterialsContractStockPriceValueChanged(eventArgs);

        if (ConsumptionUsage.IsConsumption())
        {
            await MaterialsConsumptionControl.ApplyMaterialPrices();
        }

        if (PositionMonitorUsage.IsPositionMonitor())
        {
            await MaterialsPositionMonitorControl.ApplyMaterialPrices();
        }
    }

    /// <summary>
    /// Guarded by IsInitialized. It then awaits every visible tab in tab order, including bin
    /// allocation and overview.
    /// </summary>
    public async Task OnAfterSolutionChanged()
    {
        if (IsInitialized == false)
        {
            return;
        }

        await MaterialsConsumptionControl.OnAfterSolutionChanged();

        if (IsMarketVisible)
        {
            await MaterialsMarketControl.OnAfterSolutionChanged();
        }

        if (IsStockVisible)
        {
            await MaterialsStockControl.OnAfterSolutionChanged();
        }

        if (IsContractStockVisible)
        {
            await MaterialsContractStockControl.OnAfterSolutionChanged();
        }

        if (IsContractVisible)
        {
            await MaterialsContractControl.OnAfterSolutionChanged();
        }

        if (IsBinAllocationVisible)
        {
            await MaterialsBinAllocationControl.OnAfterSolutionChanged();
        }

        if (IsOverviewVisible)
        {
            await MaterialsOverviewControl.OnAfterSolutionChanged();
        }

        if (IsPositionMonitorVisible)
        {
            await MaterialsPositionMonitorControl.OnAfterSolutionChanged();
        }
    }

    /// <summary>
    /// Clearing sensitivity reaches only consumption and the visible market, stock and
    /// contract-stock models.
    /// </summary>
    public void ClearSensitivity()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.ClearSensitivity();

        if (IsMarketVisible)
        {
            MaterialsMarketControl.ClearSensitivity();
        }

        if (IsStockVisible)
        {
            MaterialsStockControl.ClearSensitivity();
        }

        if (IsContractStockVisible)
        {
            MaterialsContractStockControl.ClearSensitivity();
        }
    }

    /// <summary>
    /// Clears the previous solution on the same models as ClearSensitivity, plus a visible contract
    /// tab.
    /// </summary>
    public void ClearPreviousSolution()
    {
        if (IsInitialized == false)
        {
            return;
        }

        MaterialsConsumptionControl.ClearPreviousSolution();

        if (IsMarketVisible)
        {
            MaterialsMarketControl.ClearPreviousSolution();
        }

        if (IsStockVisible)
        {
            MaterialsStockControl.ClearPreviousSolution();
        }

        if (IsContractStockVisible)
        {
            MaterialsContractStockControl.ClearPreviousSolution();
        }

        if (IsContractVisible)
        {
            MaterialsContractControl.ClearPreviousSolution();
        }
    }

    /// <summary>
    /// Names of the price column tokens. A parametrics argument whose column header token name is
    /// in this set counts as a price run, and such a run is refused for recipe materials and for
    /// the global site.
    /// </summary>
    public static HashSet<string> ParametricsOnPriceTokenNames = [nameof(BestmixToken.Field_MarketPrice), nameof(BestmixToken.Field_StockPrice), nameof(BestmixToken.Field_ContractStockPrice)];

    /// <summary>
    /// The active tab determines the argument. Consumption is checked first, then each optional tab
    /// only when it is both visible and active. Consumption and market pass the dimension and site
    /// filters, while stock and contract stock take none. With any other tab active, wizardArg
    /// stays null. The Try methods' return values are not read; only whether wizardArg is still
    /// null counts.
    /// </summary>
    public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper)
    {
        RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg = null;

        if (MaterialsConsumptionControl.IsActive)
        {
            MaterialsController.TryGetValidParametericsArgForConsumptionTab(DimensionIdForFilter, FormulaSiteIdForFilter, out wizardArg);
        }
        else if (IsMarketVisible && MaterialsMarketControl.IsActive)
        {
            MaterialsController.TryGetValidParametericsArgForMarketTab(DimensionIdForFilter, FormulaSiteIdForFilter, out wizardArg);
        }
        else if (IsStockVisible && MaterialsStockControl.IsActive)
        {
            MaterialsController.TryGetValidParametericsArgForStockTab(out wizardArg);
        }
        else if (IsContractStockVisible && MaterialsContractStockControl.IsActive)
        {
            MaterialsController.TryGetValidParametericsArgForContractStockTab(out wizardArg);
        }

        // The checks run in order and stop at the first failure with a warning box. The order is:
        // missing argument, global constraint checks, local constraint checks, price on a recipe,
        // price on the global site, then the server validation.
        if (wizardArg == null)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForThisField, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        NorrorelTranslateToken errorToken;
        // errorToken is declared once so that both pattern-matching checks can fill it through out
        // before it is shown.
        if (wizardArg is RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg globalConstraintsWizardArg && !TryValidate(globalConstraintsWizardArg, out errorToken))
        {
            DialogProvider.ShowMessageBox(this, errorToken, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        if (wizardArg is RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localConstraintsWizardArg && !TryValidate(localConstraintsWizardArg, out errorToken))
        {
            DialogProvider.ShowMessageBox(this, errorToken, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        // A recipe material together with a price column header ends the flow here.
        if (wizardArg.MaterialTypedId.IsRecipe() && ParametricsOnPriceTokenNames.Contains(wizardArg.ColumnHeaderToken.Name))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsOnPriceNotPossibleOnRecipes, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        // A site filter of -1 together with a price column ends the flow with the global-site
        // message.
        if (FormulaSiteIdForFilter == -1 && ParametricsOnPriceTokenNames.Contains(wizardArg.ColumnHeaderToken.Name))
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsNotPossibleForGlobalSite, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        // The shared function receives the argument's current value and parametrics target, passed
        // with the shared state. Its JSON result is deserialized to read the optimal-status flag
        // and the material-without-price flag.
        var validationResult = (await viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizationParametricsWizardValidation, new RecipeMultiblendOptimizationParametricsWizardValidationArg(wizardArg.CurrentValue, wizardArg.ParametricsTarget))).Result.Json.FromJson<RecipeMultiblendOptimizationParametricsWizardValidationResult>();

        // The wizard is only reachable when the server reports the project's optimization status
        // as optimal.
        if (validationResult.ProjectOptimizationStatusIsOptimal == false)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsOnlyPossibleWhenOptimal, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        if (validationResult.MaterialWithoutPriceNotAvailable)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsMaterialWithoutPriceNotAvailable, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        // The overload runs the same server validation again, then builds and shows the wizard.
        await ShowOptimizationParametricsWizard(viewModelHelper, wizardArg);
    }

    /// <summary>
    /// Checks product-only first, then enzyme; the first match sets the token and the result. For
    /// example, a product-only enzyme gets the products message, not the enzyme message.
    /// </summary>
    private static bool TryValidate(RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg globalConstraintsWizardArg, out NorrorelTranslateToken errorToken)
    {
        var validationPassed = true;
        errorToken = null;

        if (globalConstraintsWizardArg.IsProductOnlyMaterial)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleOnProducts;
            validationPassed = false;
        }
        else if (globalConstraintsWizardArg.IsEnzyme)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes;
            validationPassed = false;
        }

        return validationPassed;
    }

    /// <summary>
    /// The local checks run in this order: product-only, not in use, fixed or main fixed, enzyme.
    /// The not-in-use message takes the translated material label, lowercased with the UI
    /// language's capitalization rule, as its parameter.
    /// </summary>
    private static bool TryValidate(RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localConstraintsWizardArg, out NorrorelTranslateToken errorToken)
    {
        var validationPassed = true;

        errorToken = null;
        if (localConstraintsWizardArg.IsProductOnlyMaterial)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleOnProducts;
            validationPassed = false;
        }
        else if (localConstraintsWizardArg.Use == false)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleBecauseItIsNotInUse.WithParams(BestmixToken.UiLabel_Material.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            validationPassed = false;
        }
        else if (localConstraintsWizardArg.IsFixed || localConstraintsWizardArg.IsMainFixed)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleSubRecipes;
            validationPassed = false;
        }
        else if (localConstraintsWizardArg.IsEnzyme)
        {
            errorToken = BestmixToken.MsgBox_OptimizationParametricsNotPossibleForEnzymes;
            validationPassed = false;
        }

        return validationPassed;
    }

    /// <summary>
    /// This public overload performs its own server validation, so a caller that already holds an
    /// argument can use it directly, without the local checks of the other overload. It then builds
    /// the shared state, the two pages and the window settings before showing the wizard.
    /// </summary>
    public async Task ShowOptimizationParametricsWizard(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg)
    {
        var validationResult = (await viewModelHelper.ExecuteFunctionPassingSharedState(SharedFunction.RecipeMultiblendOptimizationParametricsWizardValidation, new RecipeMultiblendOptimizationParametricsWizardValidationArg(wizardArg.CurrentValue, wizardArg.ParametricsTarget))).Result.Json.FromJson<RecipeMultiblendOptimizationParametricsWizardValidationResult>();
        if (validationResult.ProjectOptimizationStatusIsOptimal == false)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsOnlyPossibleWhenOptimal, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        if (validationResult.MaterialWithoutPriceNotAvailable)
        {
            DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_Multiblend_OptimizationParametricsMaterialWithoutPriceNotAvailable, BestmixToken.MsgBox_OptimizationParametrics, MsgBoxButton.OK, MsgBoxImage.Warning);
            return;
        }

        // The site and customer names from the argument are used only for the wizard title.
        var siteName = wizardArg.Site;
        var customerName = wizardArg.Customer;
        // A site list object is looked up only for a specific site. When the filter is -1, the
        // parametrics page gets null.
        var site = FormulaSiteIdForFilter != -1 ? ApiClient.ListObjectCache.Get<ListSite>(FormulaSiteIdForFilter, true) : null;

        var sharedState = GetSharedState(viewModelHelper, wizardArg, validationResult);

        // Both pages receive the same shared state instance, so values entered on the input page
        // are what the optimization page sees.
        var pages = new List<IWizardPageViewModel>
        {
            new InputViewModel(sharedState),
            new ParametricsOptimizationViewModel(sharedState, site)
        };

        // The window setting is keyed on the optimization parametrics type plus the template's
        // domain type name and id. The numbers 1400 and 800 are passed along with that key.
        var optimizationProject = Entity.GetTemplateTypedId();

        var settings = new WizardSettings(
            BestmixToken.UILabel_ParametricsOn.WithParams(CreateDynamicTokenPart(wizardArg, siteName, customerName)),
            BestmixImage.OptimizationParametrics,
            UserSettingsService.Controls.GetOrCreateUserSettingForWindow(UserSettingKey.GetOrCreateKeyForParametricsWizard(BestmixParametricsType.Optimization.Name, optimizationProject.DomainTypeName, optimizationProject.Id), 1400, 800),
            UserSettingKey.WizardProgressBarIsCollapsed);

        var wizardContext = new WizardContext(pages, settings);

        await DialogProvider.ShowWizard(wizardContext, this, true);
    }

    /// <summary>
    /// Chooses the shared state class by argument type: local material constraints first, then
    /// per-site constraints. Any other argument goes to the global class together with the current
    /// site filter. Only the local variant receives the extra true argument.
    /// </summary>
    private SharedBlendOptimizationParametrics GetSharedState(RecipeMultiblendViewModelHelper viewModelHelper, RecipeMultiblendShowOptimizationParametricsWizardArg wizardArg, RecipeMultiblendOptimizationParametricsWizardValidationResult validationResult)
    {
        var applicationSettings = new ApplicationSettings(ClientContext);
        // Solver options are taken from the helper's entity and project template. The optimize
        // argument adds the application's singleblend linear solver name, the entity's batch flag
        // and the Standard optimization type.
        var solverOptions = SolverHelper.GetSolverOptions(_viewModelHelper.Entity, _viewModelHelper.ProjectTemplate, applicationSettings);
        var multiblendOptimizeArg = MultiblendSolverHelper.GetRecipeMultiblendOptimizeArg(applicationSettings.SingleblendLinearSolverName, Entity.IsBatchProject, OptimizationType.Standard, solverOptions);

        if (wizardArg is RecipeMultiblendShowLocalMaterialConstraintsOptimizationParametricsWizardArg localMaterialConstraintsWizardArg)
        {
            return new SharedLocalBlendOptimizationParametricsMaterialConstraints(viewModelHelper, localMaterialConstraintsWizardArg, validationResult, multiblendOptimizeArg, true);
        }

        if (wizardArg is RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg perSiteMaterialConstraintsWizardArg)
        {
            return new SharedPerSiteBlendOptimizationParametricsConstraints(viewModelHelper, perSiteMaterialConstraintsWizardArg, validationResult, multiblendOptimizeArg);
        }

        return new SharedGlobalBlendOptimizationParametricsConstraints(viewModelHelper, wizardArg, validationResult, multiblendOptimizeArg, FormulaSiteIdForFilter);
    }

    /// <summary>
    /// Builds the title text from the argument's own string form, optional site and customer parts,
    /// and the translated column header. For example, a form of "Fat", site "North", an empty
    /// customer and header "Min" give "Fat - Site North (Min)", with the site label translated.
    /// Local nutrient constraint arguments skip both the site and customer parts.
    /// </summary>
    private static string CreateDynamicTokenPart(RecipeMultiblendShowOptimizationParametricsWizardArg parametricsArg, string site, string customer)
    {
        var sb = new StringBuilder();

        sb.Append($"{parametricsArg}");

        if (parametricsArg is not RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg)
        {
            // Null or empty site and customer strings add nothing to the title.
            if (site.IsNotNullOrEmpty())
            {
                sb.Append($" - {BestmixToken.Field_Site.TokenTranslatedValue} {site}");
            }

            if (customer.IsNotNullOrEmpty())
            {
                sb.Append($" - {BestmixToken.Field_Customer.TokenTranslatedValue} {customer}");
            }
        }

        sb.Append($" ({parametricsArg.ColumnHeaderToken.TokenTranslatedValue})");

        return sb.ToString();
    }

    /// <summary>
    /// Only the consumption tab reacts to the swing setting change, and no initialization guard
    /// applies.
    /// </summary>
    public void OnAfterApplySwingConstraintsSettingChanged(string applySwingConstraintsSettingName)
    {
        MaterialsConsumptionControl.OnAfterApplySwingConstraintsSettingChanged(applySwingConstraintsSettingName);
    }

    /// <summary>
    /// Marks the stock, contract-stock, position-monitor and consumption models to reload on next
    /// activation. There are no visibility or initialization checks, because the constructor always
    /// creates these models.
    /// </summary>
    public void RefreshOnStocksChanges()
    {
        MaterialsStockControl.RefreshOnNextActivate();
        MaterialsContractStockControl.RefreshOnNextActivate();
        MaterialsPositionMonitorControl.RefreshOnNextActivate();
        MaterialsConsumptionControl.RefreshOnNextActivate();
    }
}
