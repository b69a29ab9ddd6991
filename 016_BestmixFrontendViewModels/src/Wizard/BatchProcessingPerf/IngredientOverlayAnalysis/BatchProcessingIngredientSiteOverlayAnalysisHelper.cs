/*
 * Loads site overlays for a set of ingredients, lets the user edit, reset and equation-calculate
 * their nutrient values, and saves the changed ones in batches. InitializeIngredientOverlays,
 * reached through GetIngredientOverlayAnalysisRows, must run first: it fills the ingredient and
 * overlay caches, the site-to-parent map, the selected-site sets, the nutrient list and the
 * formatters that every later edit, reset, preview and save reads. Each edit finds the overlay's
 * parent through _siteIdsWithParent and writes values against the parent's MergedAnalysis. It then
 * recalculates the ingredient's overlays and records the overlay's DomainKey in ChangedOverlays.
 * Saving picks cached overlays by those keys, optionally after running equations, and sends them
 * 100 at a time.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

public class BatchProcessingIngredientSiteOverlayAnalysisHelper
    : IBatchProcessingIngredientOverlayAnalysisHelperBase<AnalysisOverlayRow, IngredientSiteOverlay>,
        IHasEquationPreview.ICanExecuteEquationPreview
{
    /// <summary>
    /// One calculator instance serves every load, edit, reset and equation run of this helper; it
    /// is built in the constructor from the same shared services.
    /// </summary>
    private readonly IngredientOverlayCalculator _overlayCalculator;

    /// <summary>
    /// Null until InitializeIngredientOverlays stores the caller's list; the reset loops and row
    /// building iterate it afterwards.
    /// </summary>
    private List<int> _nutrientIds;
    /// <summary>
    /// Every nutrient from the list object cache, keyed by Id and built once in the constructor;
    /// equation previews and stored results use it to resolve nutrients.
    /// </summary>
    private readonly Dictionary<int, ListNutrient> _allNutrients;

    private readonly ListUnitSystem _unitSystem;

    private readonly ApplicationSettings _applicationSettings;

    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;

    /// <summary>
    /// Maps each selected site (except -1) to the first parent the site hierarchy returns; edits
    /// and equations read the parent's overlay MergedAnalysis through it.
    /// </summary>
    private Dictionary<int, int> _siteIdsWithParent;

    /// <summary>
    /// Sites the caller selected for the current load; rows only show overlays of these sites even
    /// though the cache holds more.
    /// </summary>
    private HashSet<int> _sitesSelectedForEdit;
    /// <summary>
    /// Subset of the selected sites on which the user may update the SiteId of an ingredient site
    /// overlay; resets, equation runs and permission-filtered saves act only on these.
    /// </summary>
    private HashSet<int> _sitesSelectedForEditWithUpdatePermission;

    /// <summary>
    /// One formatter per loaded nutrient id, from the working unit system, handed to the row
    /// builder.
    /// </summary>
    private Dictionary<int, NutrientDisplayFormatter> _nutrientDisplayFormatters;

    /// <summary>
    /// DomainKeys of overlays edited or reset since the last ResetChangedOverlays; being a set,
    /// editing the same overlay twice records it once.
    /// </summary>
    private HashSet<string> ChangedOverlays { get; } = new();
    /// <summary>
    /// Ingredients of the current load keyed by Id, replaced on each initialization.
    /// </summary>
    private Dictionary<int, Ingredient> IngredientsLocalCache { get; set; }

    /// <summary>
    /// Ingredient id to site id to overlay, holding every overlay the calculator returned,
    /// including sites not selected for edit such as parents, which is why row building filters by
    /// _sitesSelectedForEdit.
    /// </summary>
    internal Dictionary<int, Dictionary<int, IngredientSiteOverlay>> IngredientSiteOverlaysLocalCache { get; } = new();

    public BatchProcessingIngredientOverlayEquationResultsHelper<IngredientSiteOverlay> EquationResultsHelper { get; } =
        new();

    /// <summary>
    /// True from the first edit or reset until ResetChangedOverlays runs.
    /// </summary>
    public bool HasPendingChanges => ChangedOverlays.Any();

    public void ResetChangedOverlays()
    {
        // Only the tracking is cleared; the edited values stay in the overlay cache.
        ChangedOverlays.Clear();
    }

    public BatchProcessingIngredientSiteOverlayAnalysisHelper(ISharedBusinessServices sharedBusinessServices)
    {
        _bestmixSharedBusinessServices = new BestmixSharedBusinessServices(sharedBusinessServices);
        _overlayCalculator = new IngredientOverlayCalculator(_bestmixSharedBusinessServices);
        _unitSystem = new WorkingDataSet(_bestmixSharedBusinessServices.Context).UnitSystem;
        _applicationSettings = new ApplicationSettings(_bestmixSharedBusinessServices.Context);
        // ToDictionary throws if two cached nutrients share an Id.
        _allNutrients = _bestmixSharedBusinessServices.ListObjectCache.Get<ListNutrient>().ToDictionary(n => n.Id);
    }

    /// <summary>
    /// Reads ingredient, nutrient and site ids from the first, second and third selection
    /// collections. It loads the ingredients by id through one batch API call and initializes the
    /// caches with the ingredient analysis included. It returns both the by-nutrient rows and the
    /// overlay rows.
    /// </summary>
    public async Task<(List<SiteAnalysisOverlayByNutrientRow>, List<AnalysisOverlayRow>)>
        GetIngredientOverlayAnalysisRows(
            Configuration configuration)
    {
        var ingredientIds = configuration.Selections.ObjectCollection1.EntityIds.ToList();
        var nutrientIds = configuration.Selections.ObjectCollection2.EntityIds.ToList();
        var siteIds = configuration.Selections.ObjectCollection3.EntityIds.ToList();

        // The function result's JSON payload is deserialized into the ingredient list.
        var ingredients = (await _bestmixSharedBusinessServices.ExecuteFunction(NorrorelApiFunction.BatchGetByIds,
                new Ingredient(), new FunctionArgument().WithIntList(ingredientIds), null)).Result.Json
            .FromJson<List<Ingredient>>();
        var overlayAnalysisValuesByIngredient =
            await InitializeIngredientOverlays(ingredients, siteIds, nutrientIds, true);
        return IngredientSiteOverlayAnalysisRowBuilder.BuildRows(ingredientIds,
            nutrientIds, overlayAnalysisValuesByIngredient, _nutrientDisplayFormatters);
    }

    /// <summary>
    /// Works on ingredients already loaded by the caller; the built rows also receive the
    /// update-permitted sites.
    /// </summary>
    public async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(List<Ingredient> ingredients,
        List<int> siteIds,
        List<int> nutrientIds)
    {
        var overlayAnalysisValuesByIngredient =
            await InitializeIngredientOverlays(ingredients, siteIds, nutrientIds);
        return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
            ingredients.Select(i => i.Id).ToList(),
            nutrientIds,
            overlayAnalysisValuesByIngredient, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    /// <summary>
    /// Same as the overload above, but appends the given overlays to each ingredient's list before
    /// building rows.
    /// </summary>
    public async Task<List<AnalysisOverlayRow>> GetIngredientOverlayAnalysisRows(List<Ingredient> ingredients,
        List<int> siteIds, List<int> nutrientIds, List<IngredientSiteOverlay> overlaysToInclude)
    {
        var overlayAnalysisValuesByIngredient =
            await InitializeIngredientOverlays(ingredients, siteIds, nutrientIds);
        var ingredientIds = ingredients.Select(i => i.Id).ToList();
        // The included overlays only reach the row builder; they are not put into
        // IngredientSiteOverlaysLocalCache, so later edits and saves do not see them.
        IncludeOverlays(ingredientIds, overlayAnalysisValuesByIngredient, overlaysToInclude);
        return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(ingredientIds,
            nutrientIds,
            overlayAnalysisValuesByIngredient, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    /// <summary>
    /// Every overlay in the list is appended to every listed ingredient, whatever its own
    /// IngredientId. An ingredient with no entry gets the passed list instance itself, so all such
    /// ingredients share one list.
    /// </summary>
    private void IncludeOverlays(List<int> ingredientIds,
        Dictionary<int, List<IngredientSiteOverlay>> overlayAnalysisValuesByIngredient,
        List<IngredientSiteOverlay> overlays)
    {
        foreach (var ingredientId in ingredientIds)
        {
            if (overlayAnalysisValuesByIngredient.ContainsKey(ingredientId))
            {
                overlayAnalysisValuesByIngredient[ingredientId].AddRange(overlays);
            }
            else
            {
                overlayAnalysisValuesByIngredient.Add(ingredientId, overlays);
            }
        }
    }

    /// <summary>
    /// Rebuilds all per-load state from scratch and returns each ingredient's overlays limited to
    /// the selected sites. The full overlay set stays in the cache for parent lookups and
    /// recalculation.
    /// </summary>
    private async Task<Dictionary<int, List<IngredientSiteOverlay>>> InitializeIngredientOverlays(
        List<Ingredient> ingredients,
        List<int> siteIds, List<int> nutrientIds, bool initializeIngredientAnalysis = false)
    {
        // Cleared first so ingredients of an earlier load do not linger; resets and saves iterate
        // every cached key.
        IngredientSiteOverlaysLocalCache.Clear();
        _sitesSelectedForEdit = siteIds.ToHashSet();
        var sites = _bestmixSharedBusinessServices.ListObjectCache.Get<ListSite>().ToList();
        // Keeps the selected sites whose SiteId on an ingredient site overlay the user may update,
        // reduced to a set of ids.
        _sitesSelectedForEditWithUpdatePermission = _bestmixSharedBusinessServices.Context.Permissions
            .FilterForGivenDomainTypeSecurityProperty(
                sites.Where(s => _sitesSelectedForEdit.Contains(s.Id)).ToList(),
                BestmixDomainType.IngredientSiteOverlay,
                nameof(IngredientSiteOverlay.SiteId), EntityPermission.Update, null, true).Select(s => s.Id).ToHashSet();

        IngredientsLocalCache = ingredients.ToDictionary(i => i.Id);
        var siteHierarchy = new Hierarchy<ListSite>(sites);
        _siteIdsWithParent = new Dictionary<int, int>();
        // Site -1 gets no parent entry. First() throws if the hierarchy yields no parent, so each
        // other selected site must have one.
        foreach (var siteId in siteIds.Where(x => x != -1))
        {
            var parentId = siteHierarchy.GetParents(siteId, 1).First();
            _siteIdsWithParent[siteId] = parentId;
        }

        // The caller's list is kept by reference, not copied.
        _nutrientIds = nutrientIds;
        // ToDictionary throws on a repeated nutrient id.
        _nutrientDisplayFormatters = _nutrientIds.Select(n => new
        {
            NutrientId = n,
            Formatter = _unitSystem.GetFormatter(n)
        }).ToDictionary(v => v.NutrientId, v => v.Formatter);

        var overlayAnalysisValuesByIngredient = await _overlayCalculator.GetIngredientSiteOverlays(ingredients,
            siteIds, initializeIngredientAnalysis);
        overlayAnalysisValuesByIngredient.ForEach(kvp =>
        {
            // The whole calculator result is cached by SiteId; ToDictionary throws if one
            // ingredient has two overlays for the same site.
            IngredientSiteOverlaysLocalCache[kvp.Key] =
                kvp.Value.ToDictionary(ovl => ovl.SiteId);
        });
        // For example, with site 5 selected and overlays for sites -1, 2 and 5, the cache holds
        // all three but only site 5's overlay is returned.
        var overlayAnalysisValuesByIngredientForEdit =
            new Dictionary<int, List<IngredientSiteOverlay>>();
        overlayAnalysisValuesByIngredient.ForEach(kvp =>
        {
            overlayAnalysisValuesByIngredientForEdit[kvp.Key] =
                kvp.Value.Where(ovl => _sitesSelectedForEdit.Contains(ovl.SiteId)).ToList();
        });
        return overlayAnalysisValuesByIngredientForEdit;
    }


    /// <summary>
    /// nutrientIds maps nutrient id to the entered value. The overlay is the one at site
    /// overlayEntityId, and its values are set against the parent site's MergedAnalysis, so the
    /// parent's overlay must be cached for this ingredient.
    /// </summary>
    public List<AnalysisOverlayRow> SetNutrientValueForIngredientOverlay(int ingredientId,
        Dictionary<int, double?> nutrientIds,
        int overlayEntityId, string analysisBaseName)
    {
        var ingredientSiteOverlays = IngredientSiteOverlaysLocalCache.GetValueForKey(ingredientId);
        var ingredientSiteOverlay = ingredientSiteOverlays.GetValueForKey(overlayEntityId);
        var parentSiteId = _siteIdsWithParent.GetValueForKey(overlayEntityId);
        var parentIngredientSiteOverlay = ingredientSiteOverlays.GetValueForKey(parentSiteId);
        _overlayCalculator.SetNutrientValuesForIngredientAnalysisOverlay(ingredientSiteOverlay,
            parentIngredientSiteOverlay.MergedAnalysis,
            nutrientIds, analysisBaseName);
        var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
        // Recomputes every cached overlay of the ingredient, not only the edited one, before rows
        // are rebuilt.
        CalculateIngredientAnalysisOverlayValues(ingredientId);
        ChangedOverlays.Add(ingredientSiteOverlay.DomainKey);
        // Returns rows for this ingredient alone, built from the updated cache.
        return BuildOverlayAnalysisRows(ingredientId);
    }

    /// <summary>
    /// Recalculates all cached overlays of one ingredient in place; the ingredient and its overlays
    /// must come from the current load.
    /// </summary>
    public void CalculateIngredientAnalysisOverlayValues(int ingredientId)
    {
        var ingredientSiteOverlays = IngredientSiteOverlaysLocalCache.GetValueForKey(ingredientId);
        var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
        _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(ingredient,
            ingredientSiteOverlays.Values.ToList(),
            null, true);
    }

    /// <summary>
    /// Rows are built only from cached overlays of the selected sites, using the nutrient list and
    /// formatters stored at initialization.
    /// </summary>
    public List<AnalysisOverlayRow> BuildOverlayAnalysisRows(int ingredientId)
    {
        var ingredientSiteOverlays = IngredientSiteOverlaysLocalCache.GetValueForKey(ingredientId);
        var overlayAnalysisValuesByIngredient = new Dictionary<int, List<IngredientSiteOverlay>>
        {
            [ingredientId] = ingredientSiteOverlays.Values.Where(ovl => _sitesSelectedForEdit.Contains(ovl.SiteId))
                .ToList()
        };

        return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows([ingredientId],
            this._nutrientIds,
            overlayAnalysisValuesByIngredient, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    /// <summary>
    /// Applies one site's edits to several ingredients in one pass. Each ingredient entry sets its
    /// values at arg.OverlayEntityId against the parent overlay, recalculates that ingredient and
    /// marks the overlay changed. It returns both row kinds for the edited ingredients.
    /// </summary>
    public (List<SiteAnalysisOverlayByNutrientRow>, List<AnalysisOverlayRow>)
        SetBatchNutrientValueForIngredientSiteOverlay(SetIngredientAnalysisValuesBatchProcessingArg arg)
    {
        var analysisBase = BestmixAnalysisBase.GetByName(arg.AnalysisBaseName);
        var ingredientIds = arg.IngredientIdValueArgs.Select(x => x.IngredientId).ToList();
        var overlayAnalysisValuesByIngredient = new Dictionary<int, List<IngredientSiteOverlay>>();
        foreach (var ingredientIdValueArg in arg.IngredientIdValueArgs)
        {
            var ingredientSiteOverlays =
                IngredientSiteOverlaysLocalCache.GetValueForKey(ingredientIdValueArg.IngredientId);
            var siteOverlay = ingredientSiteOverlays.GetValueForKey(arg.OverlayEntityId);
            var parentSiteId = _siteIdsWithParent.GetValueForKey(arg.OverlayEntityId);
            var parentIngredientSiteOverlay = ingredientSiteOverlays.GetValueForKey(parentSiteId);
            _overlayCalculator.SetNutrientValuesForIngredientAnalysisOverlay(
                siteOverlay,
                parentIngredientSiteOverlay.MergedAnalysis,
                ingredientIdValueArg.ValueArgs.ToDictionary(x => x.NutrientId, x => x.EditValue),
                arg.AnalysisBaseName);
            var ingredient = IngredientsLocalCache.GetValueForKey(ingredientIdValueArg.IngredientId);
            _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(ingredient,
                ingredientSiteOverlays.Values.ToList(),
                null, true);
            ChangedOverlays.Add(siteOverlay.DomainKey);
            // Add throws if the argument repeats an ingredient id.
            overlayAnalysisValuesByIngredient.Add(ingredientIdValueArg.IngredientId,
                ingredientSiteOverlays.Values.Where(ovl => _sitesSelectedForEdit.Contains(ovl.SiteId)).ToList());
        }

        return IngredientSiteOverlayAnalysisRowBuilder.BuildRows(ingredientIds,
            _nutrientIds,
            overlayAnalysisValuesByIngredient, this._nutrientDisplayFormatters);
    }

    /// <summary>
    /// Clears the analysis values and rebuilds rows for every cached ingredient, limited to the
    /// selected sites.
    /// </summary>
    public List<AnalysisOverlayRow> ResetOverlays()
    {
        var forEditOverlays = ResetOverlaysCore(false);
        var overlaysArg = new Dictionary<int, List<IngredientSiteOverlay>>();
        forEditOverlays.ForEach(kvp =>
        {
            overlaysArg[kvp.Key] = kvp.Value.Where(ovl => _sitesSelectedForEdit.Contains(ovl.SiteId))
                .ToList();
        });

        return IngredientSiteOverlayAnalysisRowBuilder.BuildOverlayAnalysisRows(
            IngredientSiteOverlaysLocalCache.Keys.ToList(), _nutrientIds,
            overlaysArg, _nutrientDisplayFormatters, _sitesSelectedForEditWithUpdatePermission);
    }

    /// <summary>
    /// Unlike ResetOverlays, the reset result is passed on unfiltered, so the rows are built from
    /// every cached overlay, including unselected and parent sites.
    /// </summary>
    public (List<SiteAnalysisOverlayByNutrientRow>, List<AnalysisOverlayRow>) BatchResetOverlays()
    {
        var overlaysAnalysisValues = ResetOverlaysCore(false);
        return IngredientSiteOverlayAnalysisRowBuilder.BuildRows(
            IngredientSiteOverlaysLocalCache.Keys.ToList(), _nutrientIds,
            overlaysAnalysisValues,
            _nutrientDisplayFormatters);
    }

    /// <summary>
    /// Resets the cached overlays and returns, per ingredient, the full recalculated overlay list.
    /// Every caller passes false, which clears each overlay's whole Analysis. True instead sets
    /// each loaded nutrient to null on the update-permitted overlays.
    /// </summary>
    private Dictionary<int, List<IngredientSiteOverlay>> ResetOverlaysCore(bool selectedNutrientsOnly)
    {
        var overlaysArg = new Dictionary<int, List<IngredientSiteOverlay>>();
        if (selectedNutrientsOnly)
        {
            // HashSet is not safe for concurrent writes, so the parallel branch collects keys here
            // and merges them after the loop; the int value is not read.
            var threadSafeChangedOverlays = new ConcurrentDictionary<string, int>();
            // With 25 or more cached ingredients, they are processed in parallel; with 24 or fewer
            // they run one after another.
            var runInParallel = IngredientSiteOverlaysLocalCache.Count >= 25;
            if (runInParallel)
            {
                Parallel.ForEach(IngredientSiteOverlaysLocalCache, keyValuePair =>
                {
                    var ingredientId = keyValuePair.Key;
                    var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
                    var ingredientSiteOverlaysForEdit = keyValuePair.Value;
                    var ingredientSiteOverlaysByKey = ingredientSiteOverlaysForEdit.Values.ToList();
                    var ingredientSiteOverlays =
                        ingredientSiteOverlaysByKey.Where(ovl => _sitesSelectedForEditWithUpdatePermission.Contains(
                            ovl.SiteId)).ToList();
                    // Each parallel iteration takes its own calculator data and passes it to the
                    // thread-safe setter, instead of sharing the calculator's state.
                    var calculatorData = _overlayCalculator.GetThreadSafeCalculatorData();
                    foreach (var overlay in ingredientSiteOverlays)
                    {
                        // Although named siteId, this is the parent site's id; its overlay
                        // supplies the MergedAnalysis the nulled values are set against.
                        var siteId = _siteIdsWithParent.GetValueForKey(overlay.SiteId);
                        var parentOverlay = ingredientSiteOverlaysForEdit.GetValueForKey(siteId);
                        foreach (var nutrientId in _nutrientIds)
                        {
                            _overlayCalculator.ThreadSafeSetNutrientValueForIngredientAnalysisOverlay(overlay,
                                parentOverlay.MergedAnalysis,
                                nutrientId, null, overlay.AnalysisBase.Name, calculatorData);
                        }

                        threadSafeChangedOverlays[overlay.DomainKey] = overlay.Id;
                    }

                    // Recalculation covers all of the ingredient's overlays, including those at
                    // sites without update permission.
                    _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(ingredient,
                        ingredientSiteOverlaysByKey,
                        null, true);
                    // overlaysArg is a plain Dictionary shared by all iterations, so writes are
                    // serialized.
                    lock (overlaysArg)
                    {
                        overlaysArg[ingredientId] = ingredientSiteOverlaysByKey.ToList();
                    }
                });
                // Runs only after Parallel.ForEach has finished, on the calling thread.
                ChangedOverlays.AddRange(threadSafeChangedOverlays.Keys);
            }
            else
            {
                foreach (var keyValuePair in IngredientSiteOverlaysLocalCache)
                {
                    var ingredientId = keyValuePair.Key;
                    var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
                    var ingredientSiteOverlaysForEdit = keyValuePair.Value;
                    var ingredientSiteOverlaysByKey = ingredientSiteOverlaysForEdit.Values.ToList();
                    ingredientSiteOverlaysByKey
                        .Where(ovl => _sitesSelectedForEditWithUpdatePermission.Contains(ovl.SiteId)).ToList().ForEach(
                            ovl =>
                            {
                                // Same parent lookup as the parallel branch, run sequentially, so
                                // changes go straight into ChangedOverlays.
                                var siteId = _siteIdsWithParent.GetValueForKey(ovl.SiteId);
                                var parentOverlay = ingredientSiteOverlaysForEdit.GetValueForKey(siteId);
                                foreach (var nutrientId in _nutrientIds)
                                {
                                    _overlayCalculator.SetNutrientValueForIngredientAnalysisOverlay(ovl,
                                        parentOverlay.MergedAnalysis,
                                        nutrientId, null, ovl.AnalysisBase.Name);
                                }

                                ChangedOverlays.Add(ovl.DomainKey);
                            });

                    _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(ingredient,
                        ingredientSiteOverlaysByKey,
                        null, true);
                    overlaysArg[ingredientId] = ingredientSiteOverlaysByKey.ToList();
                }
            }
        }
        else
        {
            foreach (var keyValuePair in IngredientSiteOverlaysLocalCache)
            {
                var ingredientId = keyValuePair.Key;
                var ingredient = IngredientsLocalCache.GetValueForKey(ingredientId);
                var ingredientSiteOverlaysForEdit = keyValuePair.Value;
                var ingredientSiteOverlays = ingredientSiteOverlaysForEdit.Values.ToList();
                // An overlay is cleared if its site is update-permitted or it was already changed,
                // never at site -1. For example, with overlays at -1, 3 (permitted) and 7 (not
                // permitted but edited earlier), sites 3 and 7 are cleared and -1 is kept.
                ingredientSiteOverlays
                    .Where(ovl => (_sitesSelectedForEditWithUpdatePermission.Contains(ovl.SiteId) ||
                                   ChangedOverlays.Contains(ovl.DomainKey)) && ovl.SiteId != -1).ToList()
                    .ForEach(ovl =>
                    {
                        ovl.Analysis.Clear();
                        ChangedOverlays.Add(ovl.DomainKey);
                    });
                // Unlike the edit paths, the last argument here is false.
                _overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(ingredient, ingredientSiteOverlays,
                    null, false);
                overlaysArg[ingredientId] = ingredientSiteOverlays.ToList();
            }
        }

        return overlaysArg;
    }

    /// <summary>
    /// Returns empty lists when the user lacks the equations feature. Otherwise it runs an equation
    /// on every cached overlay at an update-permitted site and collects preview rows split into
    /// values on product and on dry matter.
    /// </summary>
    public async Task<(List<EquationPreviewDto>, List<EquationPreviewDto>)> EquationPreview(
        ViewModelBase origin, Configuration configuration)
    {
        var valuesOnProduct = new List<EquationPreviewDto>();
        var valuesOnDryMatter = new List<EquationPreviewDto>();

        if (!_bestmixSharedBusinessServices.Context.Permissions.HasFeature(BestmixFeature.UseEquations, false))
        {
            return (valuesOnProduct, valuesOnDryMatter);
        }

        // The user's stored ingredient equation setting, read as JSON into a nullable id.
        var alternativeEquationId = origin.UserSettingsService.Data.GetValueForKey(UserSettingKey
            .UserSettingsIngredient_EquationId.Name).FromJson<int?>();

        // Parameters and coefficient sets are loaded into the domain object cache before any
        // equation runs.
        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>(false);
        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>(false);
        foreach (var (_, overlays) in IngredientSiteOverlaysLocalCache)
        {
            var ingredientSiteOverlays =
                overlays.Values.Where(ovl => _sitesSelectedForEditWithUpdatePermission.Contains(ovl.SiteId)).ToList();
            foreach (var overlay in ingredientSiteOverlays)
            {
                // Precedence is configuration, then user setting, then the overlay's own equation.
                // For example, configuration null, user setting 12 and overlay 4 give 12; overlays
                // left with no id are skipped.
                var equationId = configuration.Settings.IngredientEquationId ??
                                 alternativeEquationId ?? overlay.EquationId;
                if (equationId.HasValue)
                {
                    var ingredient = IngredientsLocalCache.GetValueForKey(overlay.IngredientId);
                    var siteId = _siteIdsWithParent.GetValueForKey(overlay.SiteId);
                    var parentOverlay = overlays.GetValueForKey(siteId);
                    // The calculator result is cast to the ingredient result wrapper, which throws
                    // if another type comes back.
                    var results =
                        (IngredientEquationResultWrapper)await _overlayCalculator.ExecuteEquation(overlay,
                            parentOverlay.MergedAnalysis,
                            equationId.Value,
                            ingredient, true);
                    valuesOnProduct.AddRange(EquationResultsHelper.GetPreviewDtos(overlay, results.AnalysisOnProduct,
                        this._allNutrients, true));

                    valuesOnDryMatter.AddRange(EquationResultsHelper.GetPreviewDtos(overlay, results.AnalysisOnDryMatter,
                        this._allNutrients, true));
                }
            }
        }

        return (valuesOnProduct, valuesOnDryMatter);
    }

    /// <summary>
    /// Runs one equation over all site overlays of one ingredient, branch by branch. It returns
    /// empty results when the feature is missing or neither the argument nor the ingredient gives
    /// an equation id.
    /// </summary>
    public async Task<IngredientMultipleOverlayAnalysisEquationResults<IngredientSiteOverlay>>
        ExecuteEquationHierarchical(
            int? alternativeEquationId, Ingredient ingredient, bool includeIntermediateResults)
    {
        var results = new IngredientMultipleOverlayAnalysisEquationResults<IngredientSiteOverlay>();
        var equationId = alternativeEquationId ?? ingredient.EquationId;
        if (!this._bestmixSharedBusinessServices.Context.Permissions.HasFeature(BestmixFeature.UseEquations, false) ||
            !equationId.HasValue)
        {
            return results;
        }

        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>(false);
        await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>(false);
        // The equation is fetched once and reused for every site.
        var equation = await this._bestmixSharedBusinessServices.DomainObjectCache.Cache<Equation>(
            equationId.Value, false);
        var calculatedOverlaysSites = new HashSet<int>();
        // The indexer throws if the ingredient is not in the current load.
        var overlays = IngredientSiteOverlaysLocalCache[ingredient.Id];
        if (includeIntermediateResults)
        {
            // With intermediate results requested, the run works on clones keyed by SiteId, so the
            // cached overlays are not handed to the calculator.
            overlays = overlays.Select(x => NorrorelCloner.Clone(x.Value)).ToDictionary(x => x.SiteId);
        }

        // Sites are grouped by the size of their branch set and processed smallest first. For
        // example, sites with branch sizes 3, 1 and 2 run in the order 1, 2, 3.
        var overlaysBySiteLogicalEditOrder = _overlayCalculator.GetSitesPerBranch()
            .GroupBy(x => x.Value.Count)
            .OrderBy(x => x.Key)
            .ToList();
        foreach (var overlaysForSite in overlaysBySiteLogicalEditOrder)
        {
            foreach (var siteIdsByRootBranch in overlaysForSite)
            {
                var siteId = siteIdsByRootBranch.Key;
                // The indexer throws if the ingredient has no overlay for a site the calculator
                // lists.
                var overlay = overlays[siteId];
                var siteIdsByRootId = new Dictionary<int, HashSet<int>> { [siteIdsByRootBranch.Key] = siteIdsByRootBranch.Value };
                var overlaysByHierarchy = siteIdsByRootBranch.Value.Select(x => overlays.GetValueOrDefault(x))
                    .Where(x => x != null).ToList();
                // Once a site of this branch has had its equation run, the branch's overlays are
                // recalculated, limited to this branch, before the next equation on it. For a
                // branch with no site run yet, this step is skipped.
                if (calculatedOverlaysSites.Overlaps(siteIdsByRootBranch.Value))
                {
                    this._overlayCalculator.CalculateIngredientSiteAnalysisOverlayValues(ingredient, overlaysByHierarchy,
                        siteIdsByRootId, true);
                }

                var parentSite = this._siteIdsWithParent.GetValueForKey(siteId);
                var parentOverlay = overlays.GetValueForKey(parentSite);
                var ingredientEquationResult =
                    (IngredientEquationResultWrapper)await this._overlayCalculator.ExecuteEquation(overlay,
                        parentOverlay.MergedAnalysis,
                        equation,
                        ingredient, false, includeIntermediateResults);
                // Recorded after the run, so later branches containing this site trigger the
                // recalculation above.
                calculatedOverlaysSites.Add(siteId);
                this.EquationResultsHelper.StoreResults(results, ingredientEquationResult, overlay,
                    overlay.SiteId, this._allNutrients, includeIntermediateResults);
            }
        }

        return results;
    }

    /// <summary>
    /// Replaces the cached overlays of one ingredient by site and marks all of them changed. The
    /// ingredient must already be cached, or the indexer throws.
    /// </summary>
    public void SetChangedOverlays(int ingredientId, Dictionary<int, IngredientSiteOverlay> overlaysBySiteId)
    {
        foreach (var (siteId, overlay) in overlaysBySiteId)
        {
            var overlaysBySite = this.IngredientSiteOverlaysLocalCache[ingredientId];
            overlaysBySite[siteId] = overlay;
        }

        this.ChangedOverlays.AddRange(overlaysBySiteId.Values.Select(x => x.DomainKey));
    }

    /// <summary>
    /// Saves only changed overlays at sites the user may update.
    /// </summary>
    public async Task SaveChangedOverlaysWithUpdatePermission(string reasonForChange = null)
    {
        var overlays = this.GetChangedOverlays()
            .Where(x => this._sitesSelectedForEditWithUpdatePermission.Contains(x.SiteId)).ToList();
        await this.SaveChangedOverlays(overlays, reasonForChange);
    }

    /// <summary>
    /// Saves every changed overlay, without the permission filter.
    /// </summary>
    public async Task SaveChangedOverlays(string reasonForChange = null)
    {
        var changedOverlays = this.GetChangedOverlays();
        await this.SaveChangedOverlays(changedOverlays, reasonForChange);
    }

    /// <summary>
    /// Only overlays in the cache can be returned, so overlays added through IncludeOverlays are
    /// never saved from here.
    /// </summary>
    private List<IngredientSiteOverlay> GetChangedOverlays()
    {
        return this.IngredientSiteOverlaysLocalCache.Values.SelectMany(v => v.Values)
            .Where(ovl => this.ChangedOverlays.Contains(ovl.DomainKey)).ToList();
    }

    /// <summary>
    /// Returns false without saving when the reason dialog is shown and not confirmed. Otherwise it
    /// saves and returns true. ChangedOverlays is left as is; ResetChangedOverlays clears it.
    /// </summary>
    public async Task<bool> SaveChanges(ViewModelBase origin, Configuration configuration)
    {
        var alternativeEquationId = origin.UserSettingsService.Data.GetValueForKey(UserSettingKey
            .UserSettingsIngredient_EquationId.Name).FromJson<int?>();

        var reasonForChange = new AuditTrailReasonForChange();
        // The reason dialog appears only when both audit trail settings are on; otherwise an empty
        // reason object is used.
        if (_applicationSettings.IngredientAuditTrailAskReasonForChange &&
            _applicationSettings.IngredientAuditTrailAnalysisValues)
        {
            var reasonForChangeViewModel = new ReasonForChangeViewModel(reasonForChange, null);
            var showReasonDialog = await origin.DialogProvider.ShowDialog(reasonForChangeViewModel, origin);
            if (!showReasonDialog)
            {
                return false;
            }
        }

        // The wait cursor and busy indicator stay active until the method returns and are then
        // disposed.
        using var waitCursor = origin.WaitCursor.CreateWaitCursor(false);
        using var busyIndicatorAction = new BusyIndicator(origin);
        if (configuration.Settings.ExecuteIngredientEquation && this._bestmixSharedBusinessServices.Context.Permissions
                .HasFeature(BestmixFeature.UseEquations, false))
        {
            // With equations enabled, every overlay at an update-permitted site is saved, whether
            // or not it is in ChangedOverlays and whether or not an equation id was found for it.
            var changedOverlays = new List<IngredientSiteOverlay>();
            await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Parameter>(false);
            await _bestmixSharedBusinessServices.DomainObjectCache.Cache<Domain.DomainObjects.CoefficientSet>(false);
            foreach (var (_, overlays) in this.IngredientSiteOverlaysLocalCache)
            {
                var overlaysToCalculate =
                    overlays.Values.Where(ovl => this._sitesSelectedForEditWithUpdatePermission.Contains(ovl.SiteId))
                        .ToList();
                foreach (var overlay in overlaysToCalculate)
                {
                    // Same id precedence as the preview: configuration, then user setting, then
                    // overlay.
                    var equationId = configuration.Settings.IngredientEquationId ??
                                     alternativeEquationId ?? overlay.EquationId;
                    if (equationId.HasValue)
                    {
                        var ingredient = this.IngredientsLocalCache.GetValueForKey(overlay.IngredientId);
                        var siteId = this._siteIdsWithParent.GetValueForKey(overlay.SiteId);
                        var parentOverlay = overlays.GetValueForKey(siteId);
                        await this._overlayCalculator.ExecuteEquation(overlay, parentOverlay.MergedAnalysis,
                            equationId.Value,
                            ingredient, false);
                    }
                }

                changedOverlays.AddRange(overlaysToCalculate);
            }

            await this.SaveChangedOverlays(changedOverlays, reasonForChange.ReasonForChange);
        }
        else
        {
            // Without equation execution, every changed overlay is saved regardless of update
            // permission.
            await this.SaveChangedOverlays(reasonForChange.ReasonForChange);
        }

        return true;
    }

    /// <summary>
    /// Sends overlays sequentially in chunks of 100, each with the reason for change. For example,
    /// 250 overlays become three calls of 100, 100 and 50; the call results are not inspected.
    /// </summary>
    private async Task SaveChangedOverlays(List<IngredientSiteOverlay> changedOverlays, string reasonForChange)
    {
        // New overlays with an empty analysis are dropped, so unsaved overlays that were never
        // given values are not created.
        changedOverlays = changedOverlays.Where(ovl => ovl.IsNotNew || ovl.Analysis.Any()).ToList();
        var chunksOfOverlays = changedOverlays.ChunkList(100).ToList();
        foreach (var overlaySubList in chunksOfOverlays)
        {
            await this._bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchSaveIngredientSiteOverlays,
                new IngredientSiteOverlay(), new FunctionArgument().WithJsonObject(overlaySubList)
                    .WithString(reasonForChange), null);
        }
    }
}
