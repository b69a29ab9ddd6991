/*
 * Drives a single-select grid that monitors the materials of a multiblend recipe. It builds the
 * grid's columns from the stock and contract flags and has the injected controller fill the row
 * collection. Only rows whose site matches the chosen formula site stay visible, and prices are
 * applied for that site. A refresh runs at once when the view is initialized and active, and is
 * otherwise deferred until the next activation. _isInitializing lets the refresh steps run during
 * OnInitialized, and _disableRefreshDetail mutes selection-change handling while rows and the
 * selection are rebuilt.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Grid.EmptyStates;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Multiblend.Rows;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.Materials
{
  public class MultiblendMaterialsPositionMonitorControlViewModel : ViewModelBase, IMultiblendMaterialsPositionMonitorControlViewModel
  {
    /// <summary>
    /// Both decimal counts are read once in the constructor and are used by the column definitions
    /// in CreateMaterialsContext.
    /// </summary>
    private readonly int _consumptionDecimals;
    private readonly int _priceValuesDecimals;
    private readonly IMultiblendMaterialsController _controller;
    private readonly NorrorelUserSettingKey _materialsGridSettingKey;
    private readonly bool _applyStock;
    private readonly bool _applyContractStock;
    private readonly bool _applyContract;
    /// <summary>
    /// True only while OnInitialized runs InitializeMaterials, so the guards in RefreshMaterials,
    /// ApplySiteFilter and ApplyMaterialPrices pass even though IsInitialized may not be set yet.
    /// </summary>
    private bool _isInitializing;
    /// <summary>
    /// Set by RefreshOnNextActivate when a change arrives while this view is inactive; OnActivated
    /// consumes it and clears it after refreshing.
    /// </summary>
    private bool _refreshMaterials;
    /// <summary>
    /// While true, SelectedMaterialChanged ignores grid selection events, so the selection being
    /// cleared to null and then restored during a rebuild does not overwrite
    /// SelectedMaterialTypedId.
    /// </summary>
    private bool _disableRefreshDetail;

    public MultiblendMaterialsPositionMonitorControlViewModel(IMultiblendMaterialsController materialsController, NorrorelUserSettingKey materialsGridSettingKey, bool applyStock, bool applyContractStock, bool applyContract)
    {
      _controller = materialsController;
      _materialsGridSettingKey = materialsGridSettingKey;
      _applyStock = applyStock;
      _applyContractStock = applyContractStock;
      _applyContract = applyContract;
      // Until OnAfterSiteFilterSelected supplies a site, ApplySiteFilter compares each row's
      // SiteId against -1.
      FormulaSiteIdForFilter = -1;
      DimensionIdForFilter = -1;
      // When the key has no value, the null-conditional yields null and the fallback applies: 4
      // consumption decimals here and 2 price decimals on the next line.
      _consumptionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipeMultiblend_ConsumptionDecimals.Name)?.FromJson<int>() ?? 4;
      _priceValuesDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_PriceValuesDecimals.Name)?.FromJson<int>() ?? 2;
    }

    public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_PositionMonitor;

    public bool SolutionAvailable
    {
      get;
      private set => SetField(ref field, value);
    }

    /// <summary>
    /// Survives refreshes, so ApplySiteFilter can reselect the same material after the rows are
    /// rebuilt.
    /// </summary>
    public NorrorelTypedId SelectedMaterialTypedId
    {
      get;
      private set => SetField(ref field, value);
    }

    public NorrorelGridContext<RecipeMultiblendMaterialPositionMonitorRow> MaterialsContext
    {
      get;
      set => SetField(ref field, value);
    }

    public RecipeMultiblendMaterialPositionMonitorRowCollection Materials
    {
      get;
      private set => SetField(ref field, value);
    }

    public NorrorelFilter<RecipeMultiblendMaterialPositionMonitorRow> MaterialSiteFilter
    {
      get;
      set => SetField(ref field, value);
    }

    public int FormulaSiteIdForFilter
    {
      get;
      set => SetField(ref field, value);
    }

    public int DimensionIdForFilter
    {
      get;
      set => SetField(ref field, value);
    }

    public override async Task OnInitialized()
    {
      await base.OnInitialized();
      _isInitializing = true;
      await InitializeMaterials();
      _isInitializing = false;
    }

    /// <summary>
    /// Refreshes only if a change was recorded while inactive, then clears the flag.
    /// </summary>
    public override async Task OnActivated()
    {
      await base.OnActivated();
      if (!_refreshMaterials)
        return;
      await RefreshMaterials();
      _refreshMaterials = false;
    }

    /// <summary>
    /// Rebuilds both the collection and the grid context from scratch, so the column set is
    /// evaluated again against current settings.
    /// </summary>
    public async Task OnAfterEntityRefresh()
    {
      if (!IsInitialized)
        return;
      await InitializeMaterials();
    }

    private async Task InitializeMaterials()
    {
      Materials = new RecipeMultiblendMaterialPositionMonitorRowCollection();
      MaterialsContext = CreateMaterialsContext();
      await RefreshMaterials();
    }

    /// <summary>
    /// Order matters here. The controller first fills the rows, then the site filter flags them and
    /// picks a selection. Only after that, and only if a solution is available, is the final
    /// selection forwarded by an explicit SelectedMaterialChanged call. Grid events stay muted
    /// throughout the rebuild.
    /// </summary>
    private async Task RefreshMaterials()
    {
      if (!_isInitializing && !IsInitialized)
        return;
      using (new BusyIndicator(this, MaterialsContext))
      {
        _disableRefreshDetail = true;
        await _controller.CreateMaterialPositionMonitorRows(Materials);
        await ApplySiteFilter();
        _disableRefreshDetail = false;
        if (!SolutionAvailable)
          return;
        await SelectedMaterialChanged(MaterialsContext.SelectedItem);
      }
    }

    private async Task ApplySiteFilter()
    {
      if (!_isInitializing && !IsInitialized)
        return;
      _disableRefreshDetail = true;
      MaterialsContext.SelectedItem = null;
      // The grid applies this as a fixed filter that keeps rows whose HasFormulasForSiteFilter
      // equals true.
      NorrorelFilter<RecipeMultiblendMaterialPositionMonitorRow> norrorelFilter = new NorrorelFilter<RecipeMultiblendMaterialPositionMonitorRow>(x => (object) x.HasFormulasForSiteFilter, NorrorelFilterOperator.Equal, (object) true);
      // For example, with FormulaSiteIdForFilter = 3, a row with SiteId 3 gets true and a row with
      // SiteId 5 gets false and is hidden. The flags are set before the filter is assigned, so the
      // grid sees the updated values.
      Materials.ForEach(material => material.HasFormulasForSiteFilter = material.SiteId == FormulaSiteIdForFilter);
      MaterialSiteFilter = norrorelFilter;
      await ApplyMaterialPrices();
      Predicate<RecipeMultiblendMaterialPositionMonitorRow> filterPredicate = x => x.HasFormulasForSiteFilter;
      // This prefers the previously selected material if it is still visible. Otherwise the first
      // visible row is taken, and if no row passes, the selection stays null.
      if (SelectedMaterialTypedId != null)
        MaterialsContext.SelectedItem = Materials.Where(x => x.MaterialTypedId == SelectedMaterialTypedId).FirstOrDefault(x => filterPredicate(x));
      if (MaterialsContext.SelectedItem == null)
        MaterialsContext.SelectedItem = Materials.FirstOrDefault(x => filterPredicate(x));
      _disableRefreshDetail = false;
    }

    /// <summary>
    /// Skipped without a solution. Otherwise the controller applies prices for the current formula
    /// site to the whole collection.
    /// </summary>
    public async Task ApplyMaterialPrices()
    {
      if (!_isInitializing && !IsInitialized)
        return;
      if (!SolutionAvailable)
        return;
      await _controller.ApplyMaterialPositionMonitorPricesForSite(FormulaSiteIdForFilter, Materials);
    }

    public async Task SolutionAvailabilityChanged(bool available)
    {
      SolutionAvailable = available;
      // SolutionAvailable is stored either way, but a refresh is triggered only when the view is
      // initialized and the solution became available. Because both operands are bool, & gives the
      // same result as &&.
      if (!(IsInitialized & available))
        return;
      await RefreshInstantlyOrDelayed();
    }

    /// <summary>
    /// ApplySiteFilter reselects rows with events muted, so the detail update is triggered
    /// explicitly afterwards, but only once initialized and with a solution.
    /// </summary>
    public async Task OnAfterSiteFilterSelected(int siteId)
    {
      FormulaSiteIdForFilter = siteId;
      await ApplySiteFilter();
      if (!IsInitialized)
        return;
      if (!SolutionAvailable)
        return;
      await SelectedMaterialChanged(MaterialsContext.SelectedItem);
    }

    /// <summary>
    /// Only stores the dimension id; no refresh is triggered here.
    /// </summary>
    public Task OnAfterDimensionFilterSelected(int dimensionId)
    {
      DimensionIdForFilter = dimensionId;
      return Task.CompletedTask;
    }

    public Task OnAfterDimensionChange() => Task.CompletedTask;

    /// <summary>
    /// Defers the refresh only when the view is inactive. When the view is active,
    /// RefreshOnNextActivate returns at once and nothing is refreshed.
    /// </summary>
    public void OnAfterBatchWeightChanged() => RefreshOnNextActivate();

    public Task OnAfterSolutionChanged() => RefreshInstantlyOrDelayed();

    /// <summary>
    /// Records a pending refresh only for an initialized view that is not currently active.
    /// </summary>
    public void RefreshOnNextActivate()
    {
      if (!IsInitialized || IsActive)
        return;
      _refreshMaterials = true;
    }

    /// <summary>
    /// An active view refreshes now; any other case falls through to the deferred path.
    /// </summary>
    protected async Task RefreshInstantlyOrDelayed()
    {
      if (IsInitialized && IsActive)
        await RefreshMaterials();
      else
        RefreshOnNextActivate();
    }

    public void OnGridControlGotFocus(INorrorelGridContext gridContext) => _controller.SetPositionMonitorGridFocus(gridContext);

    /// <summary>
    /// Code, description, site, customer and version columns are always added, and a hidden status
    /// column is added when either status setting is on. The stock flag adds three columns, the
    /// contract stock flag three and the contract flag six. Price columns use the price decimals
    /// and quantity columns the consumption decimals. Items and the fixed filter are supplied
    /// through delegates that read Materials and MaterialSiteFilter on each call, so replacing
    /// those properties takes effect without rebuilding the context.
    /// </summary>
    private NorrorelGridContext<RecipeMultiblendMaterialPositionMonitorRow> CreateMaterialsContext()
    {
      ApplicationSettings applicationSettings = new ApplicationSettings(ClientContext);
      NorrorelGridContext<RecipeMultiblendMaterialPositionMonitorRow> materialsContext = new NorrorelGridContext<RecipeMultiblendMaterialPositionMonitorRow>();
      materialsContext.AddFieldImageLabel(NorrorelTranslateToken.Field_Code, x => (object) x.Code, x => x.Image);
      materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => (IComparable) x.Description);
      materialsContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => (IComparable) x.ExtendedDescription).WithIsVisible(false);
      materialsContext.AddFieldLabel(BestmixToken.Field_Site, x => (IComparable) x.MaterialSite);
      materialsContext.AddFieldLabel(BestmixToken.Field_Customer, x => (IComparable) x.MaterialCustomer);
      materialsContext.AddFieldNumericInt(NorrorelTranslateToken.Field_Version, x => (object) x.MaterialVersion, false);
      if (applicationSettings.UseStatuses || applicationSettings.UseRecipeStatuses)
        materialsContext.AddFieldLabel(BestmixToken.Field_Status, x => (IComparable) x.MaterialStatus).WithIsVisible(false);
      materialsContext.AddFieldNumeric(BestmixToken.Field_AveragePrice, x => (object) x.VisualAveragePrice, false, _priceValuesDecimals);
      materialsContext.AddFieldNumeric(BestmixToken.Field_Consumption, x => (object) x.VisualConsumption, false, _consumptionDecimals);
      materialsContext.AddFieldNumeric(BestmixToken.Field_MarketPrice, x => (object) x.MarketPriceData.VisualPrice, false, _priceValuesDecimals).WithDecorator(CreateMaterialMarketPriceDecorator);
      materialsContext.AddFieldNumeric(BestmixToken.Field_Purchased, x => (object) x.VisualMarketPurchased, false, _consumptionDecimals);
      if (_applyStock)
      {
        materialsContext.AddFieldNumeric(BestmixToken.Field_StockPrice, x => (object) x.StockPriceData.VisualPrice, false, _priceValuesDecimals).WithDecorator(CreateMaterialStockPriceDecorator);
        materialsContext.AddFieldNumeric(BestmixToken.Field_Stock, x => (object) x.VisualStock, false, _consumptionDecimals);
        materialsContext.AddFieldNumeric(BestmixToken.Field_StockConsumption, x => (object) x.VisualStockConsumption, false, _consumptionDecimals);
      }
      if (_applyContractStock)
      {
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractStockPrice, x => (object) x.ContractStockPriceData.VisualPrice, false, _priceValuesDecimals).WithDecorator(CreateMaterialContractStockPriceDecorator);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractStock, x => (object) x.VisualContractStock, false, _consumptionDecimals);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractStockConsumption, x => (object) x.VisualContractStockConsumption, false, _consumptionDecimals);
      }
      if (_applyContract)
      {
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractAgreementPrice, x => (object) x.ContractAgreementPriceData.VisualPrice, false, _priceValuesDecimals).WithDecorator(CreateMaterialContractAgreementPriceDecorator);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractAgreementQuantity, x => (object) x.VisualContractAgreementQuantity, false, _consumptionDecimals);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractAgreementConsumption, x => (object) x.VisualContractAgreementConsumption, false, _consumptionDecimals);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractOptionPrice, x => (object) x.ContractOptionPriceData.VisualPrice, false, _priceValuesDecimals).WithDecorator(CreateMaterialContractOptionPriceDecorator);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractOptionQuantity, x => (object) x.VisualContractOptionQuantity, false, _consumptionDecimals);
        materialsContext.AddFieldNumeric(BestmixToken.Field_ContractOptionConsumption, x => (object) x.VisualContractOptionConsumption, false, _consumptionDecimals);
      }
      materialsContext.IsMultiSelect = false;
      materialsContext.DynamicItems = () => Materials;
      materialsContext.DynamicFixedFilter = () => MaterialSiteFilter;
      materialsContext.SelectedItemChanged = SelectedMaterialChanged;
      materialsContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(_materialsGridSettingKey);
      materialsContext.ShowAutoFilterRow = true;
      materialsContext.WithEmptyStatesManager(NorrorelGridControlEmptyStatesManager.WithAllDefaultStatesConfigured(DetermineCurrentEmptyStateCallback));
      return materialsContext;
    }

    /// <summary>
    /// Each decorator casts the row to the monitor row type and passes the price data that belongs
    /// to its own column, along with the cell value.
    /// </summary>
    private static NorrorelGridCellDecoration CreateMaterialMarketPriceDecorator(RowCellValue x) => DecorationHelper.MaterialPriceDecorator(null, ((RecipeMultiblendMaterialPositionMonitorRow) x.CurrentRow).MarketPriceData, (object) x.CellValue);

    private static NorrorelGridCellDecoration CreateMaterialStockPriceDecorator(RowCellValue x) => DecorationHelper.MaterialPriceDecorator(null, ((RecipeMultiblendMaterialPositionMonitorRow) x.CurrentRow).StockPriceData, (object) x.CellValue);

    private static NorrorelGridCellDecoration CreateMaterialContractStockPriceDecorator(RowCellValue x) => DecorationHelper.MaterialPriceDecorator(null, ((RecipeMultiblendMaterialPositionMonitorRow) x.CurrentRow).ContractStockPriceData, (object) x.CellValue);

    private static NorrorelGridCellDecoration CreateMaterialContractAgreementPriceDecorator(RowCellValue x) => DecorationHelper.MaterialPriceDecorator(null, ((RecipeMultiblendMaterialPositionMonitorRow) x.CurrentRow).ContractAgreementPriceData, (object) x.CellValue);

    private static NorrorelGridCellDecoration CreateMaterialContractOptionPriceDecorator(RowCellValue x) => DecorationHelper.MaterialPriceDecorator(null, ((RecipeMultiblendMaterialPositionMonitorRow) x.CurrentRow).ContractOptionPriceData, (object) x.CellValue);

    /// <summary>
    /// A held state is left untouched. Otherwise an empty grid shows NoResults when grid filters
    /// are active and Empty when they are not.
    /// </summary>
    private void DetermineCurrentEmptyStateCallback(INorrorelGridContext ctx, bool gridFiltersActive)
    {
      if (ctx.EmptyStatesManager.HoldCurrentState)
        return;
      if (gridFiltersActive)
        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.NoResults);
      else
        ctx.EmptyStatesManager.UpdateState(NorrorelViewEmptyState.Empty);
    }

    /// <summary>
    /// Only non-null rows update the remembered id, so clearing the selection keeps the last
    /// material for later reselection. The body is synchronous, and the await on a completed task
    /// only satisfies the async signature.
    /// </summary>
    private async Task SelectedMaterialChanged(RecipeMultiblendMaterialPositionMonitorRow row)
    {
      if (_disableRefreshDetail)
        return;
      if (row != null)
        SelectedMaterialTypedId = row.MaterialTypedId;
      await Task.CompletedTask;
    }
  }
}
