/*
 * Keeps an in-memory working copy of ingredient-per-customer analysis overlays for a batch edit
 * wizard, and turns it into grid rows. InitializeIngredientOverlays loads the overlays, the site
 * overlays that serve as their parents and the permission sets, and stores them in shared
 * dictionaries that every later method reads. The edit, reset and equation methods change overlays
 * in those dictionaries, recalculate them against a parent analysis and record their DomainKey in
 * ChangedOverlays. The save methods pick the flagged or permitted overlays and send them to the
 * backend in batches. One of the row-loading methods must run before any other member is used,
 * because the caches, nutrient list, formatters and permission sets are only filled there.
 */
using System.Collections.Concurrent;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;
using Bestmix.Domain.Dtos.Equations;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

/// <summary>
/// Works on a single wizard session: each load replaces the cached state, so the caches describe
/// only the most recent selection of ingredients, nutrients and customers.
/// </summary>
public class BatchProcessingIngredientCustomerOverlayAnalysisHelper : IBatchProcessingIngredientOverlayAnalysisHelperBase<AnalysisOverlayRow, IngredientCustomerOverlay>, IHasEquationPreview.ICanExecuteEquationPreview
{
    private readonly IngredientOverlayCalculator _overlayCalculator;
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    private List<int> _nutrientIds;
    private readonly Dictionary<int, ListNutrient> _allNutrients;
    private readonly ListUnitSystem _unitSystem;
    private readonly ApplicationSettings _applicationSettings;
    private Dictionary<int, NutrientDisplayFormatter> _nutrientDisplayFormatters;
    /// <summary>
    /// Customer ids chosen in the wizard, which may include -1 for the general overlay; used to
    /// decide which overlays appear in the rows.
    /// </summary>
    private HashSet<int> _customersSelectedForEdit;
    /// <summary>
    /// The subset of the selected customers whose customer-overlay Update permission passes; only
    /// these overlays are reset, sent to equations or saved by the permission-aware save path.
    /// </summary>
    private HashSet<int> _customersSelectedForEditWithUpdatePermission;
    /// <summary>
    /// Outer key is the ingredient id and inner key is the site id; these merged site analyses are
    /// the parent values for customers that take their overlay values from a site.
    /// </summary>
    private Dictionary<int, Dictionary<int, IngredientSiteOverlay>> ConnectedSiteOverlaysByIngredient { get; }
    /// <summary>
    /// Holds DomainKey strings of overlays edited since the last load or reset, so the same overlay
    /// edited twice is recorded once.
    /// </summary>
    private HashSet<string> ChangedOverlays { get; }
    private Dictionary<int, Ingredient> IngredientsLocalCache { get; set; }
    /// <summary>
    /// Outer key is the ingredient id and inner key is the customer id; overlays are edited in
    /// place here and later saved from here.
    /// </summary>
    internal Dictionary<int, Dictionary<int, IngredientCustomerOverlay>> IngredientCustomerOverlaysLocalCache { get; }
    public BatchProcessingIngredientOverlayEquationResultsHelper<IngredientCustomerOverlay> EquationResultsHelper { get; }

    /// <summary>
    /// True as soon as any edit, reset or SetChangedOverlays call has flagged an overlay, until the
    /// next load or ResetChangedOverlays.
    /// </summary>
    public bool HasPendingChanges => ChangedOverlays.Any();

    public void ResetChangedOverlays() => ChangedOverlays.Clear();

    public BatchProcessingIngredientCustomerOverlayAnalysisHelper(Norrorel.Framework.SharedFunctions.ISharedBusinessServices sharedBusinessServices)
    {
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _overlayCalculator = new IngredientOverlayCalculator(_bestmixSharedBusinessServices);
        EquationResultsHelper = new BatchProcessingIngredientOverlayEquationResultsHelper<IngredientCustomerOverlay>();
        IngredientCustomerOverlaysLocalCache = new Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>();
        ConnectedSiteOverlaysByIngredient = new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>();
        ChangedOverlays = [];
        // The unit system read here supplies the per-nutrient formatters built on every load.
        var workingDataSet = new WorkingDataSet(_bestmixSharedBusinessServices.Context);
        _unitSystem = workingDataSet.UnitSystem;
        _applicationSettings = new ApplicationSettings(_bestmixSharedBusinessServices.Context);
        _allNutrients = _bestmixSharedBusinessServices.ListObjectCache.Get<ListNutrient>().ToDictionary(n => n.Id);
    }

    /// <summary>
    /// Selection collections are read in a fixed order: the first holds ingredient ids, the second
    /// nutrient ids and the third customer ids; ingredients are fetched in one batch call before
    /// overlays are loaded.
    /// </summary>
    public async Task<(List<CustomerAnalysisOverlayByNutrientRow> CustomerOverlayRows, List<AnalysisOverlayRow> AnalysisRows)> GetIngredientOverlayAnalysisRows(Configuration configuration)
    {
        var ingredientIds = configuration.Selections.ObjectCollection1.EntityIds.ToList();
        var nutrientIds = configuration.Selections.ObjectCollection2.EntityIds.ToList();
        var customerIds = configuration.Selections.ObjectCollection3.EntityIds.ToList();

        var result = await _bestmixSharedBusinessServices.ExecuteFunction(NorrorelEnums.NorrorelApiFunction.BatchGetByIds, new Ingredient(), new FunctionArgument().WithIntList(ingredientIds));
        var ingredients = result.Result.Json.FromJson<List<Ingredient>>();

        // Passing initializeIngredientAnalysis as true asks the overlay calculator to prepare
        // ingredient analyses as well; the other overload leaves it false.
        var overlayAnalysisValuesByIngredientForEdit = await InitializeIngredientOverlays(ingredients, customerIds, nutrientIds, initializeIngredientAnalysis: true);

        var rows = IngredientCustomerOverlayAnalysisRowBuilder.BuildRows(ingredientIds, nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters);
        return rows;
    }

    /// <summary>
    /// Takes ingredients that are already loaded and returns only the analysis rows, with the
    /// permission set passed on so the builder can tell which customers may be edited.
    /// </summary>
    public async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(List<Ingredient> ingredients, List<int> customerIds, List<int> nutrientIds)
    {
        var overlayAnalysisValuesByIngredientForEdit = await InitializeIngredientOverlays(ingredients, customerIds, nutrientIds);
        return IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(ingredients.Select(i => i.Id).ToList(), nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters, _customersSelectedForEditWithUpdatePermission);
    }

    /// <summary>
    /// Resets all per-session state and fills it again; any unsaved flags in ChangedOverlays are
    /// lost by calling it.
    /// </summary>
    private async Task<Dictionary<int, List<IngredientCustomerOverlay>>> InitializeIngredientOverlays(List<Ingredient> ingredients, List<int> customerIds, List<int> nutrientIds, bool initializeIngredientAnalysis = false)
    {
        IngredientCustomerOverlaysLocalCache.Clear();
        ConnectedSiteOverlaysByIngredient.Clear();
        ChangedOverlays.Clear();
        _customersSelectedForEdit = customerIds.ToHashSet();
        // Must follow the assignment of _customersSelectedForEdit, because the permission filter
        // only looks at customers in that set.
        GetCustomersWithPermissions();

        IngredientsLocalCache = ingredients.ToDictionary(i => i.Id);
        _nutrientIds = nutrientIds;
        CreateNutrientDisplayFormatters();
        // Minus one stands for the general overlay, which is not a real customer, so it is removed
        // before overlays are requested from the calculator.
        const int GENERAL_OVERLAY_ID = -1;
        var realCustomerIds = customerIds.Except([GENERAL_OVERLAY_ID]).ToList();

        var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientCustomerOverlay>>();
        // With only the general overlay selected no request is made, and the caches stay empty.
        if (realCustomerIds.Any()) {
            var overlays = await _overlayCalculator.GetIngredientCustomerOverlays(ingredients, realCustomerIds, initializeIngredientAnalysis);
            overlays.Item1.ForEach(kvp => {
                IngredientCustomerOverlaysLocalCache[kvp.Key] = kvp.Value.ToDictionary(ovl => ovl.CustomerId);
                // The cache keeps every returned overlay, while the returned lists keep only the
                // selected customers; ToList makes new lists, so the general overlays added later
                // never enter the cache.
                overlayAnalysisValuesByIngredientForEdit[kvp.Key] = kvp.Value.Where(ovl => _customersSelectedForEdit.Contains(ovl.CustomerId)).ToList();
            });

            overlays.Item2.ForEach(kvp => {
                ConnectedSiteOverlaysByIngredient[kvp.Key] = kvp.Value.ToDictionary(ovl => ovl.SiteId);
            });
        }

        // Example: customerIds [-1, 5] fetches overlays for customer 5, then each ingredient's
        // list gets customer 5's overlay followed by a general entry carrying the ingredient's own
        // analysis.
        IncludeGeneralOverlay(ingredients, customerIds, overlayAnalysisValuesByIngredientForEdit);
        return overlayAnalysisValuesByIngredientForEdit;
    }

    private static void IncludeGeneralOverlay(List<Ingredient> ingredients, List<int> customerIds, Dictionary<int, List<IngredientCustomerOverlay>> overlayAnalysisValuesByIngredientForEdit)
    {
        const int GENERAL_OVERLAY_ID = -1;

        if (!customerIds.Contains(GENERAL_OVERLAY_ID))
        {
            return;
        }

        // When no real customer overlays were loaded, every ingredient gets an empty list here so
        // that it still receives a general entry; otherwise only ingredients already present in
        // the dictionary get one.
        if (overlayAnalysisValuesByIngredientForEdit.Count == 0)
        {
            foreach (var ingredient in ingredients)
            {
                overlayAnalysisValuesByIngredientForEdit[ingredient.Id] = new List<IngredientCustomerOverlay>();
            }
        }

        var ingredientsByIngredientId = ingredients.ToDictionary(x => x.Id);

        foreach (var kvp in overlayAnalysisValuesByIngredientForEdit)
        {
            var ingredient = ingredientsByIngredientId[kvp.Key];
            // The general entry shows the ingredient's base analysis as its merged analysis and is
            // marked as a mock overlay.
            var mockOvl = new IngredientCustomerOverlay
            {
                MergedAnalysis = ingredient.Analysis,
                CustomerId = GENERAL_OVERLAY_ID,
                IsMockOverlay = true
            };
            kvp.Value.Add(mockOvl);
        }
    }

    /// <summary>
    /// One formatter per selected nutrient, keyed by nutrient id; a repeated nutrient id makes
    /// ToDictionary throw.
    /// </summary>
    private void CreateNutrientDisplayFormatters()
    {
        _nutrientDisplayFormatters = _nutrientIds.Select(n => new { NutrientId = n, Formatter = _unitSystem.GetFormatter(n)}).ToDictionary(k => k.NutrientId, v => v.Formatter);
    }

    /// <summary>
    /// Checks the cached customer list against Update permission on the customer-overlay CustomerId
    /// property; ids missing from the customer list never enter the permission set.
    /// </summary>
    private void GetCustomersWithPermissions()
    {
        var customers = _bestmixSharedBusinessServices.ListObjectCache.Get<ListCustomer>().ToList();
        _customersSelectedForEditWithUpdatePermission = _bestmixSharedBusinessServices.Context.Permissions.FilterForGivenDomainTypeSecurityProperty(customers.Where(s => _customersSelectedForEdit.Contains(s.Id)).ToList(), BestmixDomainType.IngredientCustomerOverlay, nameof(IngredientCustomerOverlay.CustomerId), EntityPermission.Update).Select(s => s.Id).ToHashSet();
    }

    /// <summary>
    /// The dictionary maps nutrient id to the new value, where null is also passed on; the overlay
    /// is looked up by ingredient id and then by customer id.
    /// </summary>
    public List<AnalysisOverlayRow> SetNutrientValueForIngredientOverlay(int ingredientId, Dictionary<int, double?> nutrientIds, int overlayEntityId, string analysisBaseName)
    {
        var overlay = IngredientCustomerOverlaysLocalCache.GetValueForKey(ingredientId).GetValueForKey(overlayEntityId);
        var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
        var parentAnalysis = GetParentAnalysis(ingredient, overlay);

        // Values are written relative to the parent analysis, which is the connected site's merged
        // analysis or the ingredient's analysis.
        _overlayCalculator.SetNutrientValuesForIngredientAnalysisOverlay(overlay, parentAnalysis, nutrientIds, analysisBaseName);

        _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(ingredient, overlay, parentAnalysis, calculateFixedExpressions: true);
        // Flagged only after the recalculation, so a save picks up the recalculated overlay.
        ChangedOverlays.Add(overlay.DomainKey);

        return BuildOverlayAnalysisRows(ingredientId);
    }

    /// <summary>
    /// Recalculates every cached overlay of one ingredient, including customers without update
    /// permission, but flags none of them as changed.
    /// </summary>
    public void CalculateIngredientAnalysisOverlayValues(int ingredientId)
    {
        var overlaysByCustomerId = IngredientCustomerOverlaysLocalCache.GetValueForKey(ingredientId);
        var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
        foreach (var overlay in overlaysByCustomerId.Values)
        {
            var parentAnalysis = GetParentAnalysis(ingredient, overlay);
            _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(ingredient, overlay, parentAnalysis, calculateFixedExpressions: true);
        }
    }

    /// <summary>
    /// Picks the analysis an overlay is layered on: if the customer has SiteIdForOverlayValues, the
    /// merged analysis of that site's overlay for this ingredient, otherwise the ingredient's own
    /// analysis.
    /// </summary>
    private AnalysisValueCollection GetParentAnalysis(Ingredient ingredient, IngredientCustomerOverlay overlay)
    {
        var viaSite = overlay.Customer.SiteIdForOverlayValues;
        return viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;
    }

    /// <summary>
    /// Rebuilds rows for one ingredient from all of its cached overlays; the overload below then
    /// narrows them to the selected customers.
    /// </summary>
    public List<AnalysisOverlayRow> BuildOverlayAnalysisRows(int ingredientId)
    {
        var overlaysByCustomerId = IngredientCustomerOverlaysLocalCache.GetValueForKey(ingredientId); 
        var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientCustomerOverlay>> { [ingredientId] = overlaysByCustomerId.Values.ToList() };
        return BuildOverlayAnalysisRows(overlayAnalysisValuesByIngredientForEdit);
    }

    /// <summary>
    /// Applies one overlay entity id to every listed ingredient; each ingredient gets its own
    /// nutrient values, then recalculation and flagging as in the single edit.
    /// </summary>
    public (List<CustomerAnalysisOverlayByNutrientRow> CustomerOverlayRows, List<AnalysisOverlayRow> AnalysisRows) SetBatchNutrientValueForIngredientCustomerOverlay(SetIngredientAnalysisValuesBatchProcessingArg arg)
    {
        var ingredientIds = arg.IngredientIdValueArgs.Select(x => x.IngredientId).ToList();
        var overlayAnalysisValuesByIngredientForEdit = new Dictionary<int, List<IngredientCustomerOverlay>>();
        foreach (var ingredientIdValueArg in arg.IngredientIdValueArgs)
        {
            var overlay = IngredientCustomerOverlaysLocalCache.GetValueForKey(ingredientIdValueArg.IngredientId).GetValueForKey(arg.OverlayEntityId);
            var ingredient = IngredientsLocalCache.GetValueForKey(ingredientIdValueArg.IngredientId);

            var viaSite = overlay.Customer.SiteIdForOverlayValues;
            var parentAnalysis = viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;
            _overlayCalculator.SetNutrientValuesForIngredientAnalysisOverlay(overlay, parentAnalysis, ingredientIdValueArg.ValueArgs.ToDictionary(x => x.NutrientId, x => x.EditValue), arg.AnalysisBaseName);
            _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(ingredient, overlay, parentAnalysis, calculateFixedExpressions: true);

            ChangedOverlays.Add(overlay.DomainKey);
            // The row input for an ingredient is refreshed from the whole cache, so an ingredient
            // listed twice receives both edits in order and appears once in this dictionary.
            overlayAnalysisValuesByIngredientForEdit[ingredientIdValueArg.IngredientId] = IngredientCustomerOverlaysLocalCache.GetValueForKey(ingredientIdValueArg.IngredientId).Values.ToList();
        }

        // Unlike the single-ingredient path, this returns both the customer-by-nutrient rows and
        // the analysis rows, built from all customers in the cache.
        return IngredientCustomerOverlayAnalysisRowBuilder.BuildRows(ingredientIds, _nutrientIds, overlayAnalysisValuesByIngredientForEdit, _nutrientDisplayFormatters);
    }

    /// <summary>
    /// Clears the analyses of all permitted overlays, then builds both row sets from the whole
    /// cache rather than from the dictionary the reset returns.
    /// </summary>
    public (List<CustomerAnalysisOverlayByNutrientRow> CustomerOverlayRows, List<AnalysisOverlayRow> AnalysisRows) BatchResetOverlays()
    {
        ResetOverlaysCore(selectedNutrientsOnly: false);
        return IngredientCustomerOverlayAnalysisRowBuilder.BuildRows(IngredientsLocalCache.Keys.ToList(), _nutrientIds, IngredientCustomerOverlaysLocalCache.ToDictionary(i => i.Key, i => i.Value.Select(v => v.Value).ToList()), _nutrientDisplayFormatters);
    }

    /// <summary>
    /// Same reset, but the rows are narrowed to the selected customers and only analysis rows are
    /// returned.
    /// </summary>
    public List<AnalysisOverlayRow> ResetOverlays()
    {
        var overlaysByIngredientIds = ResetOverlaysCore(selectedNutrientsOnly: false);
        return BuildOverlayAnalysisRows(overlaysByIngredientIds);
    }

    /// <summary>
    /// Returns every cached overlay per ingredient, reset or not, so that callers can rebuild rows;
    /// only overlays of customers with update permission are changed and flagged.
    /// </summary>
    private Dictionary<int, List<IngredientCustomerOverlay>> ResetOverlaysCore(bool selectedNutrientsOnly)
    {
        // To the overlays who are selected for edit, set the nutrients selected to null, and delete the child analysis
        var overlaysArg = new Dictionary<int, List<IngredientCustomerOverlay>>();

        if (selectedNutrientsOnly) {
            var threadSafeChangedOverlays = new ConcurrentDictionary<string, int>();
            // Example: 24 cached ingredients are reset one after another, while 25 or more use
            // Parallel.ForEach, one ingredient per iteration.
            var useParallel = IngredientCustomerOverlaysLocalCache.Count >= 25;
            if (useParallel) {
                Parallel.ForEach(
                    IngredientCustomerOverlaysLocalCache,
                    kvp => {
                        var ingredientId = kvp.Key;
                        var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
                        var overlays = kvp.Value.Values.ToList();
                        var overlaysToReset = overlays.Where(ovl => _customersSelectedForEditWithUpdatePermission.Contains(ovl.CustomerId)).ToList();
                        // Each parallel iteration takes its own calculator data and hands it to
                        // the thread-safe setter for every nutrient of that ingredient.
                        var calculatorData = _overlayCalculator.GetThreadSafeCalculatorData();
                        foreach (var overlay in overlaysToReset) {
                            var viaSite = overlay.Customer.SiteIdForOverlayValues;
                            var parentAnalysis = viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;
                            foreach (var nutrientId in _nutrientIds) {
                                _overlayCalculator.ThreadSafeSetNutrientValueForIngredientAnalysisOverlay(overlay, parentAnalysis, nutrientId, null, overlay.AnalysisBase.Name, calculatorData);
                            }
                            _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(ingredient, overlay, parentAnalysis, calculateFixedExpressions: true);
                            threadSafeChangedOverlays[overlay.DomainKey] = overlay.Id;
                        }
                        overlaysArg[ingredientId] = overlays.ToList();
                    });
                // Keys collected in the concurrent dictionary are copied into ChangedOverlays only
                // after the loop, so ChangedOverlays is not touched by the parallel iterations.
                ChangedOverlays.AddRange(threadSafeChangedOverlays.Keys);
            }
            else {
                foreach (var kvp in IngredientCustomerOverlaysLocalCache) {
                    ResetOverlayCollection(kvp);
                }
            }
        }
        else
        {
            // Full reset: the overlay's whole analysis is emptied rather than nulling single
            // nutrients, and the recalculation leaves calculateFixedExpressions at its default.
            foreach (var kvp in IngredientCustomerOverlaysLocalCache)
            {
                var ingredientId = kvp.Key;
                var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
                var overlaysForIngredient = kvp.Value.Values.ToList();
            
                overlaysForIngredient.Where(x => _customersSelectedForEditWithUpdatePermission.Contains(x.CustomerId)).ToList().ForEach(ovl =>
                {
                    // After clearing, the recalculation rebuilds the merged values from the parent
                    // analysis alone.
                    ovl.Analysis.Clear();
                    var viaSite = ovl.Customer.SiteIdForOverlayValues;
                    var parentAnalysis = viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;
                    _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(ingredient, ovl, parentAnalysis);
                    ChangedOverlays.Add(ovl.DomainKey);
                });
            
                overlaysArg[ingredientId] = overlaysForIngredient.ToList();
            }
        }
        
        return overlaysArg;

        // Sequential form of the per-nutrient reset: each selected nutrient is set to null under
        // the overlay's own analysis base name, then the overlay is recalculated with fixed
        // expressions and flagged.
        void ResetOverlayCollection(KeyValuePair<int, Dictionary<int, IngredientCustomerOverlay>> kvp) {
            var ingredientId = kvp.Key;
            var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
            var overlaysForIngredient = kvp.Value.Values.ToList();

            foreach (var overlay in overlaysForIngredient.Where(x => _customersSelectedForEditWithUpdatePermission.Contains(x.CustomerId)).ToList())
            {
                var viaSite = overlay.Customer.SiteIdForOverlayValues;
                var parentAnalysis = viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;
                foreach (var nutrientId in _nutrientIds)
                {
                    _overlayCalculator.SetNutrientValueForIngredientAnalysisOverlay(overlay, parentAnalysis, nutrientId, null, overlay.AnalysisBase.Name);
                }
                _overlayCalculator.CalculateIngredientAnalysisCustomerOverlay(ingredient, overlay, parentAnalysis, calculateFixedExpressions: true);
                ChangedOverlays.Add(overlay.DomainKey);
            }

            overlaysArg[ingredientId] = overlaysForIngredient.ToList();
        }
    }

    /// <summary>
    /// Filters each ingredient's overlays to the customers chosen for edit, with or without
    /// permission, and passes every cached ingredient id plus the permission set to the row
    /// builder.
    /// </summary>
    public List<AnalysisOverlayRow> BuildOverlayAnalysisRows(Dictionary<int, List<IngredientCustomerOverlay>> overlaysByIngredientIds)
    {
        var overlaysArg = new Dictionary<int, List<IngredientCustomerOverlay>>();
        overlaysByIngredientIds.ForEach(kvp => {
            overlaysArg[kvp.Key] = kvp.Value.Where(ovl => _customersSelectedForEdit.Contains(ovl.CustomerId)).ToList();
        });

        var rows = IngredientCustomerOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(IngredientCustomerOverlaysLocalCache.Keys.ToList(), _nutrientIds, overlaysArg, _nutrientDisplayFormatters, _customersSelectedForEditWithUpdatePermission);
        return rows;
    }

    /// <summary>
    /// Dry-run equation results for review, one preview list for values on product and one for
    /// values on dry matter; both stay empty without the UseEquations feature.
    /// </summary>
    public async Task<(List<EquationPreviewDto>, List<EquationPreviewDto>)> EquationPreview(Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase origin, Configuration configuration)
    {
        var valuesOnProduct = new List<EquationPreviewDto>();
        var valuesOnDryMatter = new List<EquationPreviewDto>();
        if (!_bestmixSharedBusinessServices.Context.Permissions.HasFeature(Domain.NorrorelEnums.BestmixFeature.UseEquations))
        {
            return (valuesOnProduct, valuesOnDryMatter);   
        }

        // The user's stored ingredient equation id, read from JSON; it ranks below the wizard
        // setting and above the overlay's own equation.
        var alternativeEquationId = origin.UserSettingsService.Data.GetValueForKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();

        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>();
        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>();

        foreach (var ingredientIdKvp in IngredientCustomerOverlaysLocalCache)
        {
            var overlaysByCustomerId = ingredientIdKvp.Value;
            var selectedOverlays = overlaysByCustomerId.Values.Where(ovl => _customersSelectedForEditWithUpdatePermission.Contains(ovl.CustomerId)).ToList();
            foreach (var overlay in selectedOverlays)
            {
                // Example: a null wizard setting, a user setting of 7 and an overlay equation of 3
                // give 7; when all three are null the overlay is skipped.
                var equationId = configuration.Settings.IngredientEquationId ?? alternativeEquationId ?? overlay.EquationId;
                if (equationId.HasValue)
                {
                    var ingredient = IngredientsLocalCache.GetValueForKey(overlay.IngredientId);
                    var viaSite = overlay.Customer.SiteIdForOverlayValues;
                    var parentAnalysis = viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;

                    // simulation: true is passed for the preview run; its results are only turned
                    // into preview DTOs here.
                    var results = (IngredientEquationResultWrapper) await _overlayCalculator.ExecuteEquation(overlay, parentAnalysis, equationId.Value, ingredient, simulation: true);
                    valuesOnProduct.AddRange(EquationResultsHelper.GetPreviewDtos(overlay, results.AnalysisOnProduct, _allNutrients, true));
                    valuesOnDryMatter.AddRange(EquationResultsHelper.GetPreviewDtos(overlay, results.AnalysisOnDryMatter, _allNutrients, true));
                }
            }   
        }

        return (valuesOnProduct, valuesOnDryMatter);
    }

    /// <summary>
    /// Runs one equation, the given alternative or the ingredient's own, over every cached overlay
    /// of one ingredient, regardless of permission, and gathers the results per customer.
    /// </summary>
    public async Task<IngredientMultipleOverlayAnalysisEquationResults<IngredientCustomerOverlay>> ExecuteEquation(int? alternativeEquationId, Ingredient ingredient, bool includeIntermediateResults)
    {
        var results = new IngredientMultipleOverlayAnalysisEquationResults<IngredientCustomerOverlay>();
        var equationId = alternativeEquationId ?? ingredient.EquationId;
        if (!_bestmixSharedBusinessServices.Context.Permissions.HasFeature(Domain.NorrorelEnums.BestmixFeature.UseEquations) || !equationId.HasValue)
        {
            return results;
        }

        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>();
        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>();
        var equation = await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Equation>(equationId.Value);

        // Indexing throws KeyNotFoundException if the ingredient was not part of the last load.
        var overlaysByCustomerId = IngredientCustomerOverlaysLocalCache[ingredient.Id];
        if (includeIntermediateResults)
        {
            // With intermediate results requested, the overlays are cloned first so that the
            // equation runs on the copies and the cached overlays stay untouched.
            overlaysByCustomerId = overlaysByCustomerId.Select(x => NorrorelCloner.Clone(x.Value)).ToDictionary(x => x.CustomerId);
        } 

        foreach (var (_, overlay) in overlaysByCustomerId)
        {
            var parentAnalysis = GetParentAnalysis(ingredient, overlay);
            var result = (IngredientEquationResultWrapper) await _overlayCalculator.ExecuteEquation(overlay, parentAnalysis, equation, ingredient, simulation: false, includeResults: includeIntermediateResults);
            EquationResultsHelper.StoreResults(results, result, overlay, overlay.CustomerId, _allNutrients, includeIntermediateResults);
        }

        return results;
    }

    /// <summary>
    /// Returns false only when the reason-for-change dialog is cancelled, in which case nothing is
    /// calculated or saved; otherwise it returns true.
    /// </summary>
    public async Task<bool> SaveChanges(Norrorel.Framework.Frontend.ViewModels.Base.ViewModelBase origin, Configuration configuration)
    {
        var alternativeEquationId = origin.UserSettingsService.Data.GetValueForKey(Domain.NorrorelEnums.UserSettingKey.UserSettingsIngredient_EquationId.Name).FromJson<int?>();

        // ask for reason for change
        var reasonForChange = new AuditTrailReasonForChange();
        // The dialog is shown only when the settings both ask for a reason and audit analysis
        // values; otherwise an empty reason object is sent.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange && _applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            var reasonViewModel = new Norrorel.Framework.Frontend.ViewModels.CommonControls.ReasonForChangeViewModel(reasonForChange);
            var dialogResult = await origin.DialogProvider.ShowDialog(reasonViewModel, origin);
            if (!dialogResult)
            {
                return false;
            }
        }

        // calculate equation
        using (origin.WaitCursor.CreateWaitCursor())
        using (new Norrorel.Framework.Frontend.Classes.BusyIndicator(origin))
        {
            // Equation path: the equation, chosen with the same precedence as the preview, runs on
            // each permitted overlay, and then every permitted overlay is saved, whether or not it
            // was flagged or had an equation.
            if (configuration.Settings.ExecuteIngredientEquation && _bestmixSharedBusinessServices.Context.Permissions.HasFeature(Domain.NorrorelEnums.BestmixFeature.UseEquations))
            {
                var changedOverlays = new List<IngredientCustomerOverlay>();
                await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>();
                await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>();
                foreach (var ingredientIdKvp in IngredientCustomerOverlaysLocalCache)
                {
                    var overlaysByCustomerId = ingredientIdKvp.Value;
                    var overlaysToCalculate = overlaysByCustomerId.Values.Where(ovl => _customersSelectedForEditWithUpdatePermission.Contains(ovl.CustomerId)).ToList();
                    foreach (var overlay in overlaysToCalculate)
                    {
                        var equationId = configuration.Settings.IngredientEquationId ?? alternativeEquationId ?? overlay.EquationId;
                        if (equationId.HasValue)
                        {
                            var ingredient = IngredientsLocalCache.GetValueForKey(overlay.IngredientId);
                            var viaSite = overlay.Customer.SiteIdForOverlayValues;
                            var parentAnalysis = viaSite.HasValue ? ConnectedSiteOverlaysByIngredient.GetValueForKey(ingredient.Id).GetValueForKey(viaSite.Value).MergedAnalysis : ingredient.Analysis;

                            await _overlayCalculator.ExecuteEquation(overlay, parentAnalysis, equationId.Value, ingredient, simulation: false);
                        }
                    }

                    // Every permitted overlay is added here, including those skipped because no
                    // equation id resolved.
                    changedOverlays.AddRange(overlaysToCalculate);
                }

                await SaveChangedOverlays(changedOverlays, reasonForChange.ReasonForChange);
            }   
            else
            {
                // Without equations only flagged overlays are saved, with no permission filter
                // applied.
                await SaveChangedOverlays(reasonForChange.ReasonForChange);
            }

            return true;
        }
    }

    /// <summary>
    /// Puts overlays edited elsewhere into the cache for an already loaded ingredient and flags
    /// them; an ingredient missing from the cache makes the outer indexer throw.
    /// </summary>
    public void SetChangedOverlays(int ingredientId, Dictionary<int, IngredientCustomerOverlay> overlaysByCustomerId)
    {
        foreach (var (customerId, overlay) in overlaysByCustomerId)
        {
            IngredientCustomerOverlaysLocalCache[ingredientId][customerId] = overlay;
        }
        ChangedOverlays.AddRange(overlaysByCustomerId.Values.Select(x => x.DomainKey));
    }

    /// <summary>
    /// Saves flagged overlays, but only those of customers that passed the Update permission check.
    /// </summary>
    public async Task SaveChangedOverlaysWithUpdatePermission(string reasonForChange = null)
    {
        var changedOverlays = GetChangedOverlays().Where(x => _customersSelectedForEditWithUpdatePermission.Contains(x.CustomerId)).ToList();
        await SaveChangedOverlays(changedOverlays, reasonForChange);
    }

    private async Task SaveChangedOverlays(string reasonForChange = null)
    {
        var changedOverlays = GetChangedOverlays();
        await SaveChangedOverlays(changedOverlays, reasonForChange);
    }

    /// <summary>
    /// Matches cached overlays against flagged keys; general mock overlays are never in the cache,
    /// so they are never saved.
    /// </summary>
    private List<IngredientCustomerOverlay> GetChangedOverlays()
    {
        return IngredientCustomerOverlaysLocalCache.Values.SelectMany(v => v.Values).Where(ovl => ChangedOverlays.Contains(ovl.DomainKey)).ToList();
    }

    /// <summary>
    /// Overlays that are new and still have an empty analysis are dropped before saving, so no
    /// empty overlay is created on the backend.
    /// </summary>
    private async Task SaveChangedOverlays(List<IngredientCustomerOverlay> changedOverlays, string reasonForChange)
    {
        changedOverlays = changedOverlays.Where(ovl => ovl.IsNotNew || ovl.Analysis.Any()).ToList();
        // The list is split with ChunkList(100), and each page goes out in its own
        // BatchSaveIngredientCustomerOverlays call carrying the same reason for change.
        var overlaysPaged = changedOverlays.ChunkList(100).ToList();

        foreach (var overlayPage in overlaysPaged)
        {
            await _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchSaveIngredientCustomerOverlays, new IngredientCustomerOverlay(), new FunctionArgument().WithJsonObject(overlayPage).WithString(reasonForChange));
        }
    }
}
