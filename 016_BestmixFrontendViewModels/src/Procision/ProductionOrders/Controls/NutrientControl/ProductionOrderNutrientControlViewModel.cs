/*
 * Drives a window that shows nutrient control for one production order in two tabs: the order's
 * own composition and, when allowed, a consolidated composition, each viewable per lot or per
 * nutrient. The constructor fixes the start view and tab from stored user settings or from the
 * last focused screen and tab sections. Initialize then builds the per-order children, and the
 * consolidated children when that tab is shown, from rows fetched through the state helper and one
 * nutrient control calculation. InvalidateNutrientControl reruns that calculation and pushes the
 * new contributions, and optionally a new order, into the existing children. ReloadData refreshes
 * only the child that matches the selected tab and view, and stores the tab choice.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.NutrientControl;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Main.Formulas.Enums;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework;
using Bestmix.Domain.Dtos.Calvaria.Rows;
using TabKeys = Bestmix.Domain.NorrorelEnums.TabKeys;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.NutrientControl;

/// <summary>
/// Owns the child view models and the window's persisted view choices; the children are created by
/// Initialize, not by the constructor, so they are null until it has run.
/// </summary>
public sealed class ProductionOrderNutrientControlViewModel : ViewModelBase, IHasWindowUserSetting
{
    /// <summary>
    /// Il livello specifico dell'ordine di produzione
    /// </summary>
    private const int CompositionTabIndex = 0;
    
    /// <summary>
    /// Il valore aggregato della composizione finale degli ordini di produzione di livello inferiore e l'analisi corrispondente.
    /// </summary>
    private const int ConsolidatedCompositionTabIndex = 1;
    
    /// <summary>
    /// Source of the template, the last focused sections, the included orders, the composition rows
    /// and the shared function call; every data step in this class goes through it.
    /// </summary>
    private readonly ProductionOrderStateHelper _viewModelStateHelper;
    
    /// <summary>
    /// Handed unchanged to every child view model built in Initialize.
    /// </summary>
    private readonly int _compositionDecimals;
    
    /// <summary>
    /// Computed once in the constructor; ShowConsolidatedComposition adds its per-order checks on
    /// top of it.
    /// </summary>
    private readonly bool _isConsolidatedCompositionTabVisibleInTemplate;
    
    /// <summary>
    /// Nullable because OnDeactivated clears it after the first invoke, so a second closing
    /// deactivation does not run it again.
    /// </summary>
    private Action? _closeAction;

    private ProductionOrder _productionOrder;

    public ProductionOrder ProductionOrder
    {
        get => _productionOrder;
        private set
        {
            // Setting an equal order raises no notifications.
            if (Equals(_productionOrder, value))
                return;

            _productionOrder = value;
            // DisplayToken is built from the order, so it is notified alongside it.
            OnPropertyChanged(nameof(DisplayToken));
            OnPropertyChanged(nameof(ProductionOrder));
        }
    }

    private ProductionOrderNutrientControlLotCompositionViewModel _lotCompositionViewModel;
    
    public ProductionOrderNutrientControlLotCompositionViewModel LotCompositionViewModel
    {
        get => _lotCompositionViewModel;
        private set
        {
            if (Equals(_lotCompositionViewModel, value))
                return;

            _lotCompositionViewModel = value;
            OnPropertyChanged(nameof(LotCompositionViewModel));
        }
    }

    private ProductionOrderNutrientControlAnalysisViewModel _analysisViewModel;
    
    public ProductionOrderNutrientControlAnalysisViewModel AnalysisViewModel
    {
        get => _analysisViewModel;
        private set
        {
            if (Equals(_analysisViewModel, value))
                return;

            _analysisViewModel = value;
            OnPropertyChanged(nameof(AnalysisViewModel));
        }
    }

    private ProductionOrderNutrientControlConsolidatedLotCompositionViewModel _consolidatedLotCompositionViewModel;
    
    public ProductionOrderNutrientControlConsolidatedLotCompositionViewModel ConsolidatedLotCompositionViewModel
    {
        get => _consolidatedLotCompositionViewModel;
        private set
        {
            if (Equals(_consolidatedLotCompositionViewModel, value)) 
                return;

            _consolidatedLotCompositionViewModel = value;
            OnPropertyChanged(nameof(ConsolidatedLotCompositionViewModel));
        }
    }

    private ProductionOrderNutrientControlConsolidatedAnalysisViewModel _consolidatedAnalysisViewModel;
    
    public ProductionOrderNutrientControlConsolidatedAnalysisViewModel ConsolidatedAnalysisViewModel
    {
        get => _consolidatedAnalysisViewModel;
        private set
        {
            if (Equals(_consolidatedAnalysisViewModel, value))
                return;

            _consolidatedAnalysisViewModel = value;
            OnPropertyChanged(nameof(ConsolidatedAnalysisViewModel));
        }
    }

    /// <summary>
    /// Fills the label with the order's mapped domain type name, lowered by the UI language's
    /// capitalization rule, and the order's nutrient control display value; a missing translation
    /// passes null as the first parameter.
    /// </summary>
    public override NorrorelTranslateToken DisplayToken => 
        BestmixToken.UiLabel_NutrientControl.WithParams([
            ProductionOrder.GetMappedDomainType().TranslateToken.TokenTranslatedValue?.ToLowerWithUiLanguageCapitalization(),
            ProductionOrder.NutrientControlDisplayValue
        ]);
    
    public override NorrorelImage Image => BestmixImage.NutrientControl;

    public WindowUserSetting WindowUserSetting { get; }

    private bool _isPerLotView;
    
    public bool IsPerLotView
    {
        get => _isPerLotView;
        set
        {
            if (_isPerLotView == value)
                return;
            
            _isPerLotView = value;
            // Both flags are notified, then the new choice is stored so the next window opens on
            // the same view, then the child now matching the selected tab and view is reloaded.
            OnPropertyChanged(nameof(IsPerNutrientView));
            OnPropertyChanged(nameof(IsPerLotView));
            UpdateOpenOnPerLotViewUserSetting();
            ReloadData();
        }
    }

    public bool IsPerNutrientView
    {
        get => !IsPerLotView;
        set
        {
            // The IsPerLotView setter already notifies, stores and reloads, and does nothing when
            // the value is unchanged.
            IsPerLotView = !value;
            UpdateOpenOnPerLotViewUserSetting();
            OnPropertyChanged(nameof(IsPerNutrientView));
        }
    }

    /// <summary>
    /// Fixed at construction; decides whether Initialize builds the consolidated children and
    /// whether InvalidateNutrientControl touches them.
    /// </summary>
    public bool IsConsolidatedCompositionShown { get; }
    
    public ICommand CloseCommand { get; }

    private int _selectedTabIndex;
    
    public int SelectedTabIndex
    {
        get => _selectedTabIndex;
        set
        {
            if (_selectedTabIndex == value)
                return;

            _selectedTabIndex = value;
            OnPropertyChanged(nameof(SelectedTabIndex));
        }
    }

    public ProductionOrderNutrientControlViewModel(ProductionOrderStateHelper viewModelStateHelper, ProductionOrder productionOrder, Action closeAction, int compositionDecimals)
    {
        _viewModelStateHelper = viewModelStateHelper;
        _compositionDecimals = compositionDecimals;
        // All three conditions must hold, so an order without AllowMultilevel never gets the
        // consolidated tab, whatever the permission or template.
        _isConsolidatedCompositionTabVisibleInTemplate = productionOrder.AllowMultilevel
                                                         && Permissions.HasFunctionPermission(BestmixFunctionPermission.ProductionOrderEdit_Tab_ConsolidatedComposition)
                                                         && _viewModelStateHelper.Template.TemplateSettings.TabSettings.IsTabVisible(TabKeys.ProductionOrderTabKey.ConsolidatedComposition.Name);
        _closeAction = closeAction;
        CloseCommand = CommandBuilder.CreateAsync(async _ =>
        {
            await TryCloseAsync();
        });
        ProductionOrder = productionOrder;
        // The field is set directly, so no reload runs and no setting is written before
        // GetStartTabIndex reads the stored tab choice.
        _isPerLotView = StartOnPerLotView();
        // Must follow the ProductionOrder assignment and the template flag, which
        // ShowConsolidatedComposition reads, and must precede GetStartTabIndex, which falls back
        // to the composition tab when this is false.
        IsConsolidatedCompositionShown = ShowConsolidatedComposition();
        // Set before Initialize so each composition child can be told whether its tab is the one
        // selected at start.
        SelectedTabIndex = GetStartTabIndex();
        
        var windowUserSettingKey = NorrorelUserSettingKey.GetOrCreateKey(ProductionOrder.GetMappedDomainType().UserSettingCategory, UserSettingKey.Formula_NutrientControlWindow.Name);
        // 800 by 600 is passed as the default window size; the key depends on the mapped domain
        // type's user setting category.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(windowUserSettingKey, 800, 600);
    }
    
    private bool StartOnPerLotView()
    {
        // A stored choice always wins over the last focused section.
        var storedUserSettingString = UserSettingsService.Data.GetValueForKey(UserSettingKey.ProductionOrder_NutrientControl_OpenOnPerLotView.Name);
        if (storedUserSettingString is not null)
        {
            return storedUserSettingString.FromJson<bool>();
        }
        
        // Without a stored choice, the per-lot view opens only when the user last worked in
        // formula composition or formula analysis; any other section opens per nutrient.
        return _viewModelStateHelper.LastFocusedScreenSection switch
        {
            EFocusedScreenSection.FormulaComposition or EFocusedScreenSection.FormulaAnalysis => true,
            _ => false
        };
    }
    
    private int GetStartTabIndex()
    {
        var storedUserSettingString = UserSettingsService.Data.GetValueForKey(UserSettingKey.ProductionOrder_NutrientControl_OpenOnCompositionTab.Name);
        // A stored choice wins unless it points at the consolidated tab and that tab is not
        // shown in this window. Without a stored choice, the composition tab is picked if it was
        // the last focused tab section or the consolidated tab is hidden.
        var startOnCompositionTab = storedUserSettingString is not null 
            ? storedUserSettingString.FromJson<bool>() || !IsConsolidatedCompositionShown
            : _viewModelStateHelper.LastFocusedTabSection == EFocusedTabSection.Composition || !IsConsolidatedCompositionShown;
        // Example: a stored "false" with the consolidated tab shown gives false || false, so index
        // 1; the same stored value with the tab hidden gives false || true, so index 0.
        return startOnCompositionTab ? CompositionTabIndex : ConsolidatedCompositionTabIndex;
    }

    private void UpdateOpenOnPerLotViewUserSetting()
    {
        // Stored as JSON so StartOnPerLotView can read it back with FromJson<bool>.
        UserSettingsService.Data.SetValueForKey(UserSettingKey.ProductionOrder_NutrientControl_OpenOnPerLotView.Name, IsPerLotView.ToJson(), false);
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        
        // The constructor set _isPerLotView directly without notifying, so the bound view learns
        // both flags here once it has loaded.
        NotifyOfPropertyChange(nameof(IsPerLotView));
        NotifyOfPropertyChange(nameof(IsPerNutrientView));
    }

    public async void OnTabChanged()
    {
        // Switching tabs reloads the child for the new tab and records which tab was chosen.
        ReloadData();
    }

    public async void ReloadData()
    {
        // Only the child matching both the selected tab and the current view mode is reloaded;
        // children that are still null, before Initialize or for a hidden consolidated tab, are
        // skipped. A tab index other than 0 or 1 does nothing.
        switch (SelectedTabIndex)
        {
            case CompositionTabIndex:
                switch (IsPerLotView)
                {
                    case true when LotCompositionViewModel is not null:
                        await LotCompositionViewModel.ReloadData();
                        break;
                    case false when AnalysisViewModel is not null:
                        await AnalysisViewModel.ReloadData();
                        break;
                }

                // Written as the literal JSON text "true" so GetStartTabIndex can parse it with
                // FromJson<bool> the next time the window opens.
                UserSettingsService.Data.SetValueForKey(UserSettingKey.ProductionOrder_NutrientControl_OpenOnCompositionTab.Name, "true", false);
                break;
            case ConsolidatedCompositionTabIndex:
                switch (IsPerLotView)
                {
                    case true when  ConsolidatedLotCompositionViewModel is not null:
                        await ConsolidatedLotCompositionViewModel.ReloadData();
                        break;
                    case false when ConsolidatedAnalysisViewModel is not null:
                        await ConsolidatedAnalysisViewModel.ReloadData();
                        break;
                }

                UserSettingsService.Data.SetValueForKey(UserSettingKey.ProductionOrder_NutrientControl_OpenOnCompositionTab.Name, "false", false);
                break;
        }
    }

    public async Task Initialize(IEnumerable<ProductionOrderLotCompositionRow> lotCompositionRows, 
        Expression<Func<INorrorelFilter>> dynamicLotCompositionFilter,
        ProductionOrderLotCompositionRow? selectedLotCompositionRow,
        Expression<Func<IEnumerable<ProductionOrderAnalysisRow>>> dynamicAnalysisRows,
        Expression<Func<INorrorelFilter>> dynamicAnalysisFilter,
        Expression<Func<INorrorelSequencer>> dynamicAnalysisSequencer,
        ProductionOrderAnalysisRow? selectedAnalysisRow)
    {
        // The per-order rows are fetched once and shared by both per-order children and, after
        // consolidation, by the consolidated ones.
        var productionOrderNutrientControlLotCompositionRows = await _viewModelStateHelper.GetLotCompositionRowsForNutrientControl(ProductionOrder, lotCompositionRows);
        // One calculation serves every child built here; its Bool argument carries
        // IsConsolidatedCompositionShown, and only the consolidated children read
        // ConsolidatedCompositionContributions from the response.
        var result = await _viewModelStateHelper
            .ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderCalculateNutrientControl, new FunctionArgument
            {
                Bool = IsConsolidatedCompositionShown
            });
        var response = result.Result.Json.FromJson<ProductionOrderCalculateNutrientControlResponse>();
        
        // Unlike the analysis child, this one receives the selected row's material id rather than
        // the row, plus a flag telling it whether the composition tab is the start tab.
        LotCompositionViewModel = new ProductionOrderNutrientControlLotCompositionViewModel(ProductionOrder, 
            productionOrderNutrientControlLotCompositionRows,
            dynamicLotCompositionFilter, 
            dynamicAnalysisRows, 
            dynamicAnalysisFilter, 
            dynamicAnalysisSequencer, 
            response.CompositionContributions, 
            selectedLotCompositionRow?.MaterialTypedId,
            _compositionDecimals,
            SelectedTabIndex == CompositionTabIndex);

        AnalysisViewModel = new ProductionOrderNutrientControlAnalysisViewModel(ProductionOrder, 
            dynamicAnalysisRows, 
            dynamicAnalysisFilter, 
            dynamicAnalysisSequencer, 
            productionOrderNutrientControlLotCompositionRows,
            dynamicLotCompositionFilter, 
            response.CompositionContributions, 
            selectedAnalysisRow,
            _compositionDecimals);
        
        // When the consolidated tab is not shown, these two properties stay unset, and
        // ReloadData's null checks rely on that.
        if (IsConsolidatedCompositionShown)
        {
            // Consolidated rows are derived from the per-order rows and the order's visual
            // allocated quantity.
            var productionOrderNutrientControlConsolidatedLotCompositionRows = ProductionOrderCompositionHelper.ConsolidateNutrientControlLotCompositionRows(productionOrderNutrientControlLotCompositionRows, ProductionOrder.VisualAllocatedQuantity);

            ConsolidatedLotCompositionViewModel = new ProductionOrderNutrientControlConsolidatedLotCompositionViewModel(ProductionOrder, 
                productionOrderNutrientControlConsolidatedLotCompositionRows,
                dynamicLotCompositionFilter, 
                dynamicAnalysisRows, 
                dynamicAnalysisFilter, 
                dynamicAnalysisSequencer, 
                response.ConsolidatedCompositionContributions,
                selectedLotCompositionRow?.MaterialTypedId, 
                _compositionDecimals,
                SelectedTabIndex == ConsolidatedCompositionTabIndex);

            ConsolidatedAnalysisViewModel = new ProductionOrderNutrientControlConsolidatedAnalysisViewModel(ProductionOrder, 
                dynamicAnalysisRows, 
                dynamicAnalysisFilter, 
                dynamicAnalysisSequencer, 
                productionOrderNutrientControlConsolidatedLotCompositionRows, 
                dynamicLotCompositionFilter, 
                response.ConsolidatedCompositionContributions, 
                selectedAnalysisRow,
                _compositionDecimals);
        }
    }

    /// <summary>
    /// Initialize must have completed first, since the children are used here without null checks.
    /// When invalidateEntity is false, the order and rows are kept and only the calculation is
    /// rerun.
    /// </summary>
    public async Task InvalidateNutrientControl(bool invalidateEntity, ProductionOrder productionOrder, IEnumerable<ProductionOrderLotCompositionRow> lotCompositionRows)
    {
        if (invalidateEntity)
        {
            ProductionOrder = productionOrder;
            var productionOrderNutrientControlLotCompositionRows = await _viewModelStateHelper.GetLotCompositionRowsForNutrientControl(ProductionOrder, lotCompositionRows);

            // The per-order children get the per-order rows here, and the consolidated children
            // get those rows consolidated, as in Initialize.
            LotCompositionViewModel.UpdateEntity(ProductionOrder, productionOrderNutrientControlLotCompositionRows);
            AnalysisViewModel.UpdateEntity(ProductionOrder, productionOrderNutrientControlLotCompositionRows);
            if (IsConsolidatedCompositionShown)
            {
                var productionOrderNutrientControlConsolidatedLotCompositionRows = ProductionOrderCompositionHelper.ConsolidateNutrientControlLotCompositionRows(productionOrderNutrientControlLotCompositionRows, ProductionOrder.VisualAllocatedQuantity);
                ConsolidatedLotCompositionViewModel.UpdateEntity(ProductionOrder, productionOrderNutrientControlConsolidatedLotCompositionRows);
                ConsolidatedAnalysisViewModel.UpdateEntity(ProductionOrder, productionOrderNutrientControlConsolidatedLotCompositionRows);
            }
        }
        
        // The calculation runs again on every call, with the same consolidated flag as in
        // Initialize.
        var result = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderCalculateNutrientControl, new FunctionArgument
        {
            Bool = IsConsolidatedCompositionShown,
        });
        var response = result.Result.Json.FromJson<ProductionOrderCalculateNutrientControlResponse>();

        // Both per-order children are refreshed concurrently from the same contributions; the
        // consolidated pair starts only after they finish.
        await Task.WhenAll(LotCompositionViewModel.Invalidate(response.CompositionContributions),
            AnalysisViewModel.Invalidate(response.CompositionContributions));
        if (IsConsolidatedCompositionShown)
        {
            await Task.WhenAll(ConsolidatedLotCompositionViewModel.Invalidate(response.ConsolidatedCompositionContributions),
                ConsolidatedAnalysisViewModel.Invalidate(response.ConsolidatedCompositionContributions));
        }
    }

    public override async Task OnDeactivated(bool close)
    {
        if (close)
        {
            // The action runs at most once, because clearing it leaves nothing for a later close
            // deactivation to call.
            _closeAction?.Invoke();
            _closeAction = null;
        }

        await base.OnDeactivated(close);
    }

    private bool ShowConsolidatedComposition()
    {
        // The template, permission and multilevel checks come first; the per-order checks below
        // only narrow the result further.
        if (!_isConsolidatedCompositionTabVisibleInTemplate)
        {
            return false;
        }
        
        // Every included order must be readable; one unreadable order hides the consolidated tab.
        if (_viewModelStateHelper.IncludedProductionOrders.Any(x => !Permissions.HasDataPermission(x, EntityPermission.Read)))
        {
            return false;
        }

        // All included orders must share this order's site and customer. With no included orders,
        // neither check finds a mismatch, so the tab is shown whenever the template allows it.
        if (_viewModelStateHelper.IncludedProductionOrders.Any(x => x.SiteId != ProductionOrder.SiteId || x.CustomerId != ProductionOrder.CustomerId))
        {
            return false;
        }

        return true;
    }
}
