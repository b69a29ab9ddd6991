/*
 * Runs a wizard page for bulk editing the production parameters of recipes or ingredients across
 * sites. TDomain picks the mode, and the mode picks the server functions, user-setting keys and
 * grid columns. A server function computes one row per material and site into BaseProcessingRows.
 * The "Site" view shows those rows filtered to the site chosen in a navigation grid. The
 * production property view pivots them into one row per material and parameter, with one value per
 * site, filtered to the chosen parameter. Every edit, select-all toggle or "Set all" command
 * becomes a SetProductionParameterValueBatchProcessingArg sent through SetValueBatchProcessing.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjects;


namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessing;

[UseViewFrom(typeof(BatchProcessingBaseViewModel<>))]
public class ProductionParametersProcessingViewModel<TDomain> : BatchProcessingBaseViewModel<BatchProcessingProductionParameterRow> where TDomain : DomainObject
{
    private readonly ApplicationSettings _applicationSettings;
    private INorrorelGridContext _siteProcessingGridContext;
    private INorrorelGridContext _productionParameterProcessingGridContext;
    private INorrorelGridContext _siteNavigationContext;
    private INorrorelGridContext _productionParameterNavigationContext;
    /// <summary>
    /// At most one of these five flags is true. Each known branch of the parameter navigation
    /// callback sets exactly one to true, and the parameter grid's field helpers receive them as
    /// lambdas so they read the current value.
    /// </summary>
    private bool _isNumericIntGridCtxSelected;
    private bool _isAvailabilityGridCtxSelected;
    private bool _isThresholdGridCtxSelected;
    private bool _isTextGridCtxSelected;
    private bool _isDosingPlaceGridCtxSelected;
    /// <summary>
    /// Fixed in the constructor and read on every API function lookup, settings key choice and
    /// column setup.
    /// </summary>
    private readonly bool _isRecipe;

    private readonly ISharedConfiguration _sharedConfiguration;
    /// <summary>
    /// After CalculateSiteRows this holds the same list instance as BaseProcessingRows, not a copy.
    /// </summary>
    private List<BatchProcessingProductionParameterRow> _siteProcessingRows = [];
    /// <summary>
    /// The instance is kept and refilled with ReplaceAll, so the grid's DynamicItems lambda keeps
    /// reading the same collection.
    /// </summary>
    private NorrorelObservableCollection<BatchProcessingProductionParameterPerProductionParameterRow> _productionParameterProcessingRows = [];
    private List<ListSite> _sites;

    private List<ConfigurationCustomData> _productionParameters;
    /// <summary>
    /// Loaded only in ingredient mode during OnInitialized; in recipe mode it stays null and is
    /// still passed to the site field helper.
    /// </summary>
    private IList<ListDosingPlace> _dosingPlaces;

    private NorrorelFilter<BatchProcessingProductionParameterRow> _siteFilter;

    private NorrorelFilter<BatchProcessingProductionParameterPerProductionParameterRow> _productionParameterFilter;

    /// <summary>
    /// These three overrides evaluate _isRecipe on each read, choosing the recipe or the ingredient
    /// server function.
    /// </summary>
    protected override NorrorelApiFunction CalculateBatchProcessingRows => _isRecipe ? ApiFunction.CalculateBatchProcessingRecipeProductionParameterRows : ApiFunction.CalculateBatchProcessingIngredientProductionParameterRows;
    protected override NorrorelApiFunction ExecuteBatchProcessing => _isRecipe ? ApiFunction.ExecuteBatchProcessingRecipeProductionParameter : ApiFunction.ExecuteBatchProcessingIngredientParameterProperty;
    protected override NorrorelApiFunction SetBatchProcessingValue => _isRecipe ? ApiFunction.SetRecipeProductionParameterValueBatchProcessing : ApiFunction.SetIngredientProductionParameterValueBatchProcessing;

    /// <summary>
    /// Starts empty. This class hands it to the dosing place field helper and reads it in
    /// SetAllForProductionParameterView to turn the selected column's token into a site id.
    /// </summary>
    private readonly Dictionary<NorrorelTranslateToken, int> _siteTokenToId;
    /// <summary>
    /// Written by the site navigation callback and used by SetAllForSiteView to limit the update to
    /// that site; it is 0 until a site is selected.
    /// </summary>
    private int _currentlySelectedSiteId;
    /// <summary>
    /// Written by the parameter navigation callback only after a known parameter kind matched;
    /// while it is null, CanSetAllForProductionParameterView is false.
    /// </summary>
    private string _currentlySelectedProductionParameterTokenName;

    public INorrorelGridContext SiteProcessingGridContext
    {
        get => _siteProcessingGridContext;
        private set => SetProperty(ref _siteProcessingGridContext, value);
    }

    public INorrorelGridContext ProductionParameterProcessingGridContext
    {
        get => _productionParameterProcessingGridContext;
        private set => SetProperty(ref _productionParameterProcessingGridContext, value);
    }

    public INorrorelGridContext SiteNavigationContext
    {
        get => _siteNavigationContext;
        private set => SetProperty(ref _siteNavigationContext, value);
    }

    public INorrorelGridContext ProductionParameterNavigationContext
    {
        get => _productionParameterNavigationContext;
        private set => SetProperty(ref _productionParameterNavigationContext, value);
    }

    public bool IsNumericIntGridCtxSelected
    {
        get => _isNumericIntGridCtxSelected;
        private set => SetProperty(ref _isNumericIntGridCtxSelected, value);
    }

    public bool IsAvailabilityGridCtxSelected
    {
        get => _isAvailabilityGridCtxSelected;
        private set => SetProperty(ref _isAvailabilityGridCtxSelected, value);
    }

    public bool IsThresholdGridCtxSelected
    {
        get => _isThresholdGridCtxSelected;
        private set => SetProperty(ref _isThresholdGridCtxSelected, value);
    }

    public bool IsTextGridCtxSelected
    {
        get => _isTextGridCtxSelected;
        private set => SetProperty(ref _isTextGridCtxSelected, value);
    }

    public bool IsDosingPlaceGridCtxSelected
    {
        get => _isDosingPlaceGridCtxSelected;
        private set => SetProperty(ref _isDosingPlaceGridCtxSelected, value);
    }

    /// <summary>
    /// Layout keys for the two processing grids, assigned once in the constructor according to the
    /// mode.
    /// </summary>
    private NorrorelUserSettingKey SitesGridSettingsKey { get; }
    private NorrorelUserSettingKey ParametersGridSettingsKey { get; }

    /// <summary>
    /// The site grid reads this through a lambda, so assigning a new list is picked up without
    /// rebuilding the grid.
    /// </summary>
    public List<BatchProcessingProductionParameterRow> SiteProcessingRows
    {
        get => _siteProcessingRows;
        set => SetProperty(ref _siteProcessingRows, value);
    }

    public NorrorelObservableCollection<BatchProcessingProductionParameterPerProductionParameterRow> ProductionParameterProcessingRows
    {
        get => _productionParameterProcessingRows;
        set => SetProperty(ref _productionParameterProcessingRows, value);
    }

    public List<ListSite> Sites
    {
        get => _sites;
        set => SetProperty(ref _sites, value);
    }

    public List<ConfigurationCustomData> ProductionParameters
    {
        get => _productionParameters;
        set => SetProperty(ref _productionParameters, value);
    }

    /// <summary>
    /// Replaced on each site selection; the site grid reads it through DynamicFixedFilter, so the
    /// new filter narrows rows to that SiteId.
    /// </summary>
    public NorrorelFilter<BatchProcessingProductionParameterRow> SiteFilter
    {
        get => _siteFilter;
        set => SetProperty(ref _siteFilter, value);
    }

    /// <summary>
    /// Replaced on each parameter selection and read by the parameter grid the same way SiteFilter
    /// is read by the site grid.
    /// </summary>
    public NorrorelFilter<BatchProcessingProductionParameterPerProductionParameterRow> ProductionParameterFilter
    {
        get => _productionParameterFilter;
        set => SetProperty(ref _productionParameterFilter, value);
    }

    public ProductionParametersProcessingViewModel(ISharedConfiguration sharedState) : base(sharedState)
    {
        // This must come first, because every assignment below depends on the mode.
        _isRecipe = typeof(TDomain) == typeof(Recipe);
        _sharedConfiguration = sharedState;
        // The two calls differ only in the domain name; the site type, default argument and custom
        // type are the same.
        ProcessingUserSettingKey = _isRecipe ?
            UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Recipe.Name, BestmixDomainType.Site.Name, default, BestmixConfigurationCustomType.ProductionProperties.Name)
            : UserSettingKey.GetOrCreateKeyForBatchProcessingProcessingPage(BestmixDomainType.Ingredient.Name, BestmixDomainType.Site.Name, default, BestmixConfigurationCustomType.ProductionProperties.Name);
        // These are the two view options; ViewOptionName is compared against these names to choose
        // which navigation and processing grid to build.
        OptionViewDomainTypes =
        [
            BestmixDomainType.Site,
            _isRecipe ? BestmixDomainType.RecipeProductionProperty : BestmixDomainType.IngredientProductionProperty
        ];
        SitesGridSettingsKey = _isRecipe
            ? UserSettingKey.RecipeProductionParameter_ProductionParameterGrid
            : UserSettingKey.IngredientProductionParameter_ProductionParameterGrid;
        ParametersGridSettingsKey = _isRecipe
            ? UserSettingKey.RecipeProductionParameter_SitesGrid
            : UserSettingKey.IngredientProductionParameter_SitesGrid;
        ShowUnit = true;
        
        // Starts empty here; this class never adds to it directly.
        _siteTokenToId = [];
        // Provides the audit trail, version and status switches read by OnFinish and both grid
        // builders.
        _applicationSettings = new ApplicationSettings(ClientContext);
    }

    public override async Task OnInitialized()
    {
        // The base initialization runs first. Dosing places are then fetched only for ingredients,
        // because only ingredient mode builds dosing place rows and columns.
        await base.OnInitialized();
        
        if (!_isRecipe)
        {
            _dosingPlaces = await ApiClient.GetListObjects<ListDosingPlace>();
        }
    }

    public override Task OnActivated()
    {
        // While the shared configuration has pending changes, no rows are refreshed and only the
        // base activation runs.
        if (!_sharedConfiguration.HasPendingChanges)
        {
            if (ViewOptionName == BestmixDomainType.Site.Name)
            {
                // Assigning null first makes the next assignment differ from the current value
                // even when BaseProcessingRows is the same list, so the grid is told to re-read
                // it.
                SiteProcessingRows = null;
                CalculateSiteRows();
            }
            else if (ViewOptionName == BestmixDomainType.IngredientProductionProperty.Name)
            {
                // The same collection is swapped out and back in, so a change is raised for the
                // parameter rows without rebuilding them.
                var tmp = ProductionParameterProcessingRows;
                ProductionParameterProcessingRows = null;
                ProductionParameterProcessingRows = tmp;
            }
        }
        return base.OnActivated();
    }
    
    public override async Task<bool> OnFinish()
    {
        // A reason is asked for only when, for the current mode, both the "ask reason for change"
        // switch and the production parameter audit trail switch are on; otherwise finishing
        // always proceeds.
        if ((!_isRecipe && _applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailProductionParameters) 
            || 
            (_isRecipe && _applicationSettings.RecipeAuditTrailAskReasonForChange && _applicationSettings.RecipeAuditTrailProductionParameters))
        {
            // The dialog is given ReasonForChange. If the dialog returns false, OnFinish returns
            // false and the wizard does not finish.
            var model = new ReasonForChangeViewModel(ReasonForChange);
            if (!await DialogProvider.ShowDialog(model, this))
            {
                return false;
            }
        }

        return true;
    }

    public override async Task ExecuteCalculateBatchProcessingRows()
    {
        // A missing setting yields null and falls back to 4 decimals; a stored value of 2 yields
        // 2.
        int decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ?? 4;
        
        // The server builds the rows from the shared configuration and receives the decimals as
        // its single int argument.
        var result = await ExecuteFunction(CalculateBatchProcessingRows, _sharedState.Configuration, new FunctionArgument().WithInt(decimals));
        BaseProcessingRows = result.Result.Json.FromJson<List<BatchProcessingProductionParameterRow>>();
        // Each row takes a snapshot right after loading, before any edit is made to it.
        BaseProcessingRows.ForEach(x => x.SetSnapshot());
    }

    /// <summary>
    /// With refreshData the cached sites, parameters and both navigation contexts are cleared so
    /// they are rebuilt below; without it the cached ones are reused.
    /// </summary>
    protected override INorrorelGridContext SetNavigationGridContext(bool refreshData)
    {
        if (refreshData)
        {
            Sites = null;
            ProductionParameters = null;
            SiteNavigationContext = null;
            ProductionParameterNavigationContext = null;
        }

        if (Sites == null)
        {
            // Loaded from configuration only when null. The same list feeds the site navigation
            // grid, the per-site value loop and the per-site column helpers.
            Sites = Configuration.GetEntities<ListSite>(ConfigurationObjectIndex.Index2);
        }
        
        if (ViewOptionName == BestmixDomainType.Site.Name)
        {
            return CreateSiteNavigationContext();
        }

        if (ViewOptionName == BestmixDomainType.RecipeProductionProperty.Name || ViewOptionName == BestmixDomainType.IngredientProductionProperty.Name)
        {
            return CreateProductionParameterNavigationContext();
        }
        
        // Any view option other than "Site" or the two production property names ends here.
        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }
    
    private INorrorelGridContext CreateSiteNavigationContext()
    {
        if (SiteNavigationContext == null)
        {
            // The items are supplied lazily through a lambda, so a later Sites reload is seen by
            // this context.
            var viewModel = CommonGridContexts.CreateEntityNavigationGridContext(() => Sites);
            // Selecting a site narrows the site grid to its rows and remembers the id for "Set
            // all".
            viewModel.SelectedItemChanged = site =>
            {
                SiteFilter = new NorrorelFilter<BatchProcessingProductionParameterRow>(x => x.SiteId, site.Id);
                _currentlySelectedSiteId = site.Id;
                
                return Task.CompletedTask;
            };
            viewModel.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixDomainType.Site.Name);
            SiteNavigationContext = viewModel;
        }
        
        return SiteNavigationContext;
    }
    
    private INorrorelGridContext CreateProductionParameterNavigationContext()
    {
        if (ProductionParameters == null)
        {
            // Keeps only token names whose selection value is true. For example, if only Threshold
            // and Bin are selected, the navigation lists just those two parameters of the current
            // domain kind.
            var productionParameterSelection = Configuration.Selections.CustomValueCollection.Where(x => x.Value == true).Select(i => i.TokenName).ToHashSet();
            ProductionParameters = ConfigurationCustomDataProvider.GetAll(BestmixConfigurationCustomType.ProductionProperties.Name, _isRecipe ? BestmixDomainType.Recipe.Name : BestmixDomainType.Ingredient.Name).Where(x => productionParameterSelection.Contains(x.TokenName)).ToList();
        }
        
        if (ProductionParameterNavigationContext == null)
        {
            // The two branches differ only in the plural header token.
            var viewModel = _isRecipe
                ? CommonGridContexts.CreateIHasDisplayValueNavigationGridContext(() => ProductionParameters,
                    BestmixDomainType.RecipeProductionProperty.TranslateTokenPlural)
                : CommonGridContexts.CreateIHasDisplayValueNavigationGridContext(() => ProductionParameters,
                    BestmixDomainType.IngredientProductionProperty.TranslateTokenPlural);
            
            // The DisplayValue of the chosen parameter picks the column group. Threshold and
            // Capacity share the numeric group, RoundingFactor and Scale share the text group, and
            // DosingOrder and Bin share the integer group.
            viewModel.SelectedItemChanged = productionParameter =>
            {
                ProductionParameterFilter = new NorrorelFilter<BatchProcessingProductionParameterPerProductionParameterRow>(x => x.ProductionParameterTokenName, productionParameter.TokenName);
                
                if (productionParameter.DisplayValue == ConfigurationCustomDataProvider.Available.DisplayValue)
                {
                    IsNumericIntGridCtxSelected = false;
                    IsAvailabilityGridCtxSelected = true;
                    IsDosingPlaceGridCtxSelected = false;
                    IsThresholdGridCtxSelected = false;
                    IsTextGridCtxSelected = false;
                }
                else if (productionParameter.DisplayValue == ConfigurationCustomDataProvider.DosingPlace.DisplayValue)
                {
                    IsNumericIntGridCtxSelected = false;
                    IsAvailabilityGridCtxSelected = false;
                    IsDosingPlaceGridCtxSelected = true;
                    IsThresholdGridCtxSelected = false;
                    IsTextGridCtxSelected = false;
                }
                else if (productionParameter.DisplayValue == ConfigurationCustomDataProvider.Threshold.DisplayValue || productionParameter.DisplayValue == ConfigurationCustomDataProvider.Capacity.DisplayValue)
                {
                    IsNumericIntGridCtxSelected = false;
                    IsAvailabilityGridCtxSelected = false;
                    IsDosingPlaceGridCtxSelected = false;
                    IsThresholdGridCtxSelected = true;
                    IsTextGridCtxSelected = false;
                }
                else if (productionParameter.DisplayValue == ConfigurationCustomDataProvider.RoundingFactor.DisplayValue || productionParameter.DisplayValue == ConfigurationCustomDataProvider.Scale.DisplayValue)
                {
                    IsNumericIntGridCtxSelected = false;
                    IsAvailabilityGridCtxSelected = false;
                    IsDosingPlaceGridCtxSelected = false;
                    IsThresholdGridCtxSelected = false;
                    IsTextGridCtxSelected = true;
                }
                else if (productionParameter.DisplayValue == ConfigurationCustomDataProvider.DosingOrder.DisplayValue || productionParameter.DisplayValue == ConfigurationCustomDataProvider.Bin.DisplayValue)
                {
                    IsNumericIntGridCtxSelected = true;
                    IsAvailabilityGridCtxSelected = false;
                    IsDosingPlaceGridCtxSelected = false;
                    IsThresholdGridCtxSelected = false;
                    IsTextGridCtxSelected = false;
                }
                else
                {
                    // An unmatched DisplayValue throws after ProductionParameterFilter has already
                    // been replaced, leaving the flags and the stored token name from the previous
                    // selection.
                    throw new ArgumentOutOfRangeException(nameof(ConfigurationCustomData.DisplayValue));
                }
                
                _currentlySelectedProductionParameterTokenName = productionParameter.TokenName;
                return Task.CompletedTask;
            };
            viewModel.AutomationId = AutomationIdHelper.GetCustomAutomationIdForNorrorelGridControl(BestmixConfigurationCustomType.ProductionProperties.Name);
            ProductionParameterNavigationContext = viewModel;
        }
        
        return ProductionParameterNavigationContext;
    }

    /// <summary>
    /// With refreshData both processing grid contexts are dropped and rebuilt below; in either
    /// branch the rows are recomputed on every call.
    /// </summary>
    protected override Task<INorrorelGridContext> SetProcessingGridContext(bool refreshData)
    {
        if (refreshData)
        {
            SiteProcessingGridContext = null;
            ProductionParameterProcessingGridContext = null;
        }
        
        // Only the context for the active view is built; the other stays as it was.
        if (ViewOptionName == BestmixDomainType.Site.Name)
        {
            //Site -----------------------------------------------------------
            CalculateSiteRows();
            // The context is created once and then reused, while its rows come from the
            // recalculation just above.
            if (SiteProcessingGridContext == null)
            {
                SiteProcessingGridContext = CreateSiteProcessingGridContext();
            }
            return Task.FromResult<INorrorelGridContext>(SiteProcessingGridContext);
        }
        
        // The parameter view is reached through either production property name, so both modes
        // share this branch.
        if (ViewOptionName == BestmixDomainType.RecipeProductionProperty.Name || ViewOptionName == BestmixDomainType.IngredientProductionProperty.Name)
        {
            //Production parameter  -----------------------------------------------------------
            CalculateProductionParameterRows();
            if (ProductionParameterProcessingGridContext == null)
            {
                ProductionParameterProcessingGridContext = CreateProductionParameterProcessingGridContext();
            }
            return Task.FromResult<INorrorelGridContext>(ProductionParameterProcessingGridContext);
        }

        throw new NorrorelException(NorrorelExceptionCode.Enums, "Invalid view option name");
    }
    
    private void CalculateSiteRows()
    {
        // A reference assignment, so the site grid shows BaseProcessingRows exactly as loaded or
        // updated.
        SiteProcessingRows = BaseProcessingRows;
    }
    
    private INorrorelGridContext CreateSiteProcessingGridContext()
    {
        // Fixed material columns come first, then the production parameter columns added by the
        // helper.
        var gridContext = new NorrorelGridContext<BatchProcessingProductionParameterRow>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.MaterialFolder);
        if (_isRecipe && _applicationSettings.UseRecipeVersions)
        {
            // Version field only shown if useRecipeVersions is true
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
        }
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer.DescriptionOrNoDescription);
        // Unlike the parameter grid, either switch shows the hidden status column in both recipe
        // and ingredient mode.
        if (_applicationSettings.UseRecipeVersions || _applicationSettings.UseStatuses)
        {
            // Status filed only shown if useRecipeVersions is true or if useStatuses is true
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus.DescriptionOrNoDescription).WithIsVisible(false);
        }
        if (_isRecipe)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite.DescriptionOrNoDescription);
        }
        // The decimals are read here without the fallback of 4 used in
        // ExecuteCalculateBatchProcessingRows.
        var compositionDecimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>(); 
        // The helper receives SiteProcessingValueEdited for cell edits, AvailabilitySelectorForAll
        // for the availability select-all toggle, and the dosing places, which are null in recipe
        // mode.
        BatchProcessingViewModelHelper.AddProductionParameterFieldsForSiteGridContext(gridContext, Configuration, SiteProcessingValueEdited, AvailabilitySelectorForAll, this, _dosingPlaces, true, compositionDecimals);
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(SitesGridSettingsKey);
        // Both are lambdas, so later replacement of SiteProcessingRows or SiteFilter reaches the
        // grid without rebuilding it.
        gridContext.DynamicItems = () => SiteProcessingRows;
        gridContext.DynamicFixedFilter = () => SiteFilter;
        // Only ingredients get "Set all", and it is enabled only while the dosing place column is
        // selected.
        if(!_isRecipe) gridContext.ContextMenuItems =
        [
            new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, CommandBuilder.CreateAsync(SetAllForSiteView, () => CanSetAllForSiteView))
        ];
        return gridContext;
    }

    private async void AvailabilitySelectorForAll(bool selected)
    {
        // Uses only the rows the site grid currently shows; if that list is null or empty, nothing
        // is changed and no server call is made.
        var rows = SiteProcessingGridContext.VisibleItems?.Invoke().OfType<BatchProcessingProductionParameterRow>().ToList();
        if (rows.IsNullOrEmpty()) return;
        
        // The local flags are set first so the grid shows the new value, then one call covers
        // every row. For example, three visible rows of site 5 send three entity ids and the site
        // list [5].
        rows.ForEach(r => r.IsAvailable = selected);
        var entityIds = rows.Select(i => i.EntityTypedId.Id).ToList();
        var siteIds = rows.Select(r => r.SiteId).Distinct().ToList();
        
        var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>();
        var arg = new SetProductionParameterValueBatchProcessingArg(entityIds, siteIds, selected, ConfigurationCustomDataProvider.Available.TokenName, decimals);
        await SetValueBatchProcessing(arg);
    }

    private async Task SiteProcessingValueEdited(List<RowCellValue> rowCells, string propertyName)
    {
        // Edited cells are grouped by their new value, giving one server call per distinct value.
        // For example, three cells set to 10 and two set to 20 make two calls.
        var grouped = rowCells.GroupBy(g => g.CellValue);
        foreach (var update in grouped)
        {
            var values = update.Select(e => e.CurrentRow).Cast<BatchProcessingProductionParameterRow>();
            var rows = values.Select(r => r.EntityTypedId.Id).ToList();
            // Site ids are de-duplicated, while entity ids keep one entry per edited row.
            var sites = values.Select(r => r.SiteId).Distinct().ToList();
            
            var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>();
            var arg = new SetProductionParameterValueBatchProcessingArg(rows, sites, update.Key, propertyName, decimals);
            await SetValueBatchProcessing(arg);
        }
    }
    
    private async Task SetAllForSiteView()
    {
        // The selected column's header token is used as the property name. Only the dosing place
        // column does anything; any other column leaves the method without a call.
        var propertyName = ProcessingGridContext.SelectedColumn.HeaderTokenName;
        if (propertyName == ConfigurationCustomDataProvider.DosingPlace.TokenName)
        {
            // The dosing place of the selected row is copied to every row of the current site, not
            // just the visible ones.
            var value = ((BatchProcessingProductionParameterRow)ProcessingGridContext.SelectedItem).DosingPlaceId;
            var rows = SiteProcessingRows.Where(x => x.SiteId == _currentlySelectedSiteId).Select(x => x.EntityTypedId.Id).ToList();
            var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>();
            var arg = new SetProductionParameterValueBatchProcessingArg(rows, [_currentlySelectedSiteId], value, propertyName, decimals);
            await SetValueBatchProcessing(arg);
        }
    }

    /// <summary>
    /// Null-safe: with no grid context or no selected column it compares null and returns false.
    /// </summary>
    public bool CanSetAllForSiteView => ProcessingGridContext?.SelectedColumn?.HeaderTokenName == ConfigurationCustomDataProvider.DosingPlace.TokenName;
    
    private void CalculateProductionParameterRows()
    {
        // Grouping by EntityTypedId gives one set of parameter rows per material, built from that
        // material's per-site rows.
        var productParameterIdGrouped = BaseProcessingRows.GroupBy(x => x.EntityTypedId);

        var productionParameterRows = new List<BatchProcessingProductionParameterPerProductionParameterRow>();
        foreach (var materialProductionParameters in productParameterIdGrouped)
        {
            // Eight pivot rows are built per material, each tagged with its parameter token and
            // holding one value per site.
            var availableRow           = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.Available.TokenName };
            var thresholdRow           = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.Threshold.TokenName };
            var capacityRow            = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.Capacity.TokenName };
            var roundingFactorRow      = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.RoundingFactor.TokenName };
            var scaleRow               = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.Scale.TokenName };
            var dosingOrderRow         = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.DosingOrder.TokenName };
            var binRow                 = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.Bin.TokenName };
            var dosingPlaceRow         = new BatchProcessingProductionParameterPerProductionParameterRow { EntityTypedId = materialProductionParameters.Key, ProductionParameterTokenName = ConfigurationCustomDataProvider.DosingPlace.TokenName };

            // Throws if one material has two rows for the same SiteId.
            var siteDictionary = materialProductionParameters.ToDictionary(x => x.SiteId);
            // Values are added in the order of Sites, so a row's Values line up with the site
            // columns. Every site must have a row for this material, or the indexer throws.
            foreach (var site in Sites)
            {
                var p = siteDictionary[site.Id];

                // Each value carries the site id and domain key, a data type matching its column
                // group, and the read-only state of the source row.
                availableRow.Values.Add(new VariableType(NorrorelDataType.Bool, site.Id, site.DomainKey) { VisualValue = p.IsAvailable, IsReadOnly = p.IsReadOnly});
                thresholdRow.Values.Add(new VariableType(NorrorelDataType.Numeric, site.Id, site.DomainKey) { VisualValue = p.VisualThreshold, IsReadOnly = p.IsReadOnly});
                capacityRow.Values.Add(new VariableType(NorrorelDataType.Numeric, site.Id, site.DomainKey) { VisualValue = p.VisualCapacity, IsReadOnly = p.IsReadOnly});
                roundingFactorRow.Values.Add(new VariableType(NorrorelDataType.Text, site.Id, site.DomainKey) { VisualValue = p.VisualRoundingFactor, IsReadOnly = p.IsReadOnly});
                scaleRow.Values.Add(new VariableType(NorrorelDataType.Text, site.Id, site.DomainKey) { VisualValue = p.Scale, IsReadOnly = p.IsReadOnly});
                dosingOrderRow.Values.Add(new VariableType(NorrorelDataType.NumericInt, site.Id, site.DomainKey) { VisualValue = p.DosingOrder, IsReadOnly = p.IsReadOnly});
                binRow.Values.Add(new VariableType(NorrorelDataType.NumericInt, site.Id, site.DomainKey) { VisualValue = p.Bin, IsReadOnly = p.IsReadOnly});
                // The dosing place value is built without a data type or domain key; its
                // VisualValue is the row's DosingPlace.
                if(!_isRecipe)dosingPlaceRow.Values.Add(new VariableType{Id = site.Id, VisualValue = p.DosingPlace, IsReadOnly = p.IsReadOnly});
            }
            
            // The order is threshold, capacity, rounding factor, scale, dosing order, bin and
            // available, with dosing place last for ingredients. Three materials give 21 rows for
            // recipes and 24 for ingredients.
            productionParameterRows.AddRange([thresholdRow, capacityRow, roundingFactorRow, scaleRow, dosingOrderRow, binRow, availableRow]);
            if(!_isRecipe) productionParameterRows.Add(dosingPlaceRow);
        }

        // Refills the existing collection instead of replacing it.
        ProductionParameterProcessingRows.ReplaceAll(productionParameterRows);
    }
    
    private INorrorelGridContext CreateProductionParameterProcessingGridContext()
    {
        var gridContext = new NorrorelGridContext<BatchProcessingProductionParameterPerProductionParameterRow>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Material.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Material.DescriptionText);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Material.ExtendedDescriptionText).WithIsVisible(false);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Folder, x => x.MaterialFolder);
        if (_isRecipe && _applicationSettings.UseRecipeVersions)
        {
            // Version field only shown if useRecipeVersions is true
            gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Version, x => x.MaterialVersion);
        }
        gridContext.AddFieldLabel(BestmixToken.Field_Customer, x => x.MaterialCustomer.DescriptionOrNoDescription);
        // Here the status column depends on the mode: recipe versions for recipes, statuses for
        // ingredients.
        if ((_isRecipe && _applicationSettings.UseRecipeVersions) || (!_isRecipe && _applicationSettings.UseStatuses))
        {
            // Status filed only shown if useRecipeVersions is true for recipe or if useStatuses is true for ingredients
            gridContext.AddFieldLabel(BestmixToken.Field_Status, x => x.MaterialStatus.DescriptionOrNoDescription).WithIsVisible(false);
        }
        if (_isRecipe)
        {
            gridContext.AddFieldLabel(BestmixToken.Field_Site, x => x.MaterialSite.DescriptionOrNoDescription);
        }
        // Each helper adds a column group for one kind of parameter and reads its flag lambda. The
        // dosing place group is added only for ingredients and is the only one given
        // _siteTokenToId.
        BatchProcessingViewModelHelper.AddAvailabilityFieldsProductionParameterGridContext(gridContext, ProductionParameterProcessingValuesEdited, SiteSelectorForAll, Sites, () => IsAvailabilityGridCtxSelected);
        if(!_isRecipe) BatchProcessingViewModelHelper.AddDosingPlaceFieldsProductionParameterGridContext(gridContext, ProductionParameterProcessingValuesEdited, Sites, _siteTokenToId, this, _dosingPlaces, () => IsDosingPlaceGridCtxSelected);
        BatchProcessingViewModelHelper.AddThresholdFieldsProductionParameterGridContext(gridContext, ProductionParameterProcessingValuesEdited, Sites, () => IsThresholdGridCtxSelected, UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>());
        BatchProcessingViewModelHelper.AddTextFieldsProductionParameterGridContext(gridContext, ProductionParameterProcessingValuesEdited, Sites, () => IsTextGridCtxSelected);
        BatchProcessingViewModelHelper.AddNumericIntFieldsProductionParameterGridContext(gridContext, ProductionParameterProcessingValuesEdited, Sites, () => IsNumericIntGridCtxSelected);
        gridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(ParametersGridSettingsKey);
        gridContext.DynamicFixedFilter = () => ProductionParameterFilter;
        gridContext.DynamicItems = () => ProductionParameterProcessingRows;
        if(!_isRecipe) gridContext.ContextMenuItems =
        [
            new NorrorelMenuButton(NorrorelTranslateToken.Button_SetAll, BestmixImage.Approve, CommandBuilder.CreateAsync(SetAllForProductionParameterView, () => CanSetAllForProductionParameterView))
        ];
        return gridContext;
    }

    private async Task SiteSelectorForAll(bool selected, int siteId)
    {
        // Uses the rows of the current processing grid that are visible, and returns without a
        // call if there are none.
        var rows = ProcessingGridContext.VisibleItems?.Invoke().OfType<BatchProcessingProductionParameterPerProductionParameterRow>().ToList();
        if (rows.IsNullOrEmpty()) return;
        
        // Sets only the value for the toggled site in each row; a row without a value for that
        // site makes First throw.
        rows.ForEach(r => r.Values.First(x => x.Id == siteId).VisualValue = selected);
        var entityIds = rows.Select(i => i.EntityTypedId.Id).ToList();
        
        var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>();
        // One call covers every visible material, limited to the single toggled site.
        var arg = new SetProductionParameterValueBatchProcessingArg(entityIds, [siteId], selected, ConfigurationCustomDataProvider.Available.TokenName, decimals);
        await SetValueBatchProcessing(arg);
    }
    
    private async Task ProductionParameterProcessingValuesEdited(List<RowCellValue> rowCells, int siteId)
    {
        // As in SiteProcessingValueEdited, there is one server call per distinct new value, but
        // always for the single site of the edited column.
        var grouped = rowCells.GroupBy(g => g.CellValue);
        foreach (var update in grouped)
        {
            var rows = update.Select(e => e.CurrentRow).Cast<BatchProcessingProductionParameterPerProductionParameterRow>();
            var rowIds = rows.Select(r => r.EntityTypedId.Id).ToList();

            // The parameter name is taken from the first row of the group, so the rows in a group
            // are expected to share one parameter.
            var productionParameterName = rows.Select(r => r.ProductionParameterTokenName).First();
            // For dosing place the cell value is expected to be a ListDosingPlace, and only its Id
            // is sent; any other value type sends null. Other parameters send the value unchanged.
            var val = productionParameterName == ConfigurationCustomDataProvider.DosingPlace.TokenName ? (update.Key as ListDosingPlace)?.Id : update.Key;
            
            var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>();
            var arg = new SetProductionParameterValueBatchProcessingArg(rowIds, [siteId], val, productionParameterName, decimals);
            await SetValueBatchProcessing(arg);
        }

        // Rebuilds every pivot row from BaseProcessingRows and refills the same collection.
        CalculateProductionParameterRows(); // Needed in case DosingPlace is selected
    }
    
    private async Task SetAllForProductionParameterView()
    {
        if(_currentlySelectedProductionParameterTokenName == ConfigurationCustomDataProvider.DosingPlace.TokenName)
        {
            // Throws if the selected column's token has no entry in the map.
            int siteId = _siteTokenToId[ProcessingGridContext.SelectedColumn.Token];
                      
            // We need to retrieve the selected value in order to retrieve its ID, used in the filter
            var selectedRow = (BatchProcessingProductionParameterPerProductionParameterRow)ProcessingGridContext.SelectedItem;
            // If the row has no value for this site, dosingPlace is null and a null id is sent
            // below.
            var dosingPlace = (ListDosingPlace)selectedRow.Values.FirstOrDefault(x => x.Id == siteId)?.VisualValue;
            
            // This is a deferred query over all dosing place rows, visible or not, and it is
            // enumerated twice: once for the ids and once for the local update.
            var dosingPlaceParameterRows = ProductionParameterProcessingRows
                        .Where(x=> x.ProductionParameterTokenName ==  _currentlySelectedProductionParameterTokenName);
            var rows = dosingPlaceParameterRows.Select(x => x.EntityTypedId.Id).ToList();
            var decimals = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name).FromJson<int>();
            var arg = new SetProductionParameterValueBatchProcessingArg(rows, [siteId], dosingPlace?.Id, _currentlySelectedProductionParameterTokenName, decimals);
            await SetValueBatchProcessing(arg);
            
            // After the server call, every dosing place row shows the chosen dosing place for that
            // site.
            dosingPlaceParameterRows.ForEach(x =>
            {
                x.Values.First(y=>y.Id == siteId).VisualValue = dosingPlace;
                x.NotifyOfPropertyChange(nameof(SetAllForProductionParameterView));
            });
        }
    }
    
    /// <summary>
    /// True only while the dosing place parameter is the one chosen in the navigation grid.
    /// </summary>
    public bool CanSetAllForProductionParameterView => _currentlySelectedProductionParameterTokenName == ConfigurationCustomDataProvider.DosingPlace.TokenName;
}
