/*
 * Records the current optimization run as a snapshot in the client-side shared state. Execute
 * syncs the state and adds a snapshot context. It then walks the dimensions in order. For each one
 * it builds the per-site layout on first use, appends one per-site entry (recipe analysis, prices,
 * composition, info on top and material values) and appends one per-dimension entry (recipe
 * constraints and multiblend prices). In multi-dimension mode it then builds a global dimension
 * keyed -1 from those layouts and snapshots it without dimension data. Last, it appends one
 * project-level entry holding the multiblend constraints.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Snapshot;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendTakeSnapshot", false)]
public class RecipeMultiblendTakeSnapshot : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Key for the all-sites entry in each dimension's per-site dictionary. TakeMainSnapshot also
    /// compares against the literal -1, and the site lists get this id added next to real site ids.
    /// </summary>
    private const int globalSiteId = -1;
    /// <summary>
    /// Key under which the aggregate dimension is stored in SnapshotsBySiteIdByDimensionId in
    /// multi-dimension mode. It has no ListDimension and no dimension data.
    /// </summary>
    private const int globalDimensionId = -1;

    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        // The shared state reaches this method only through PassThroughObject, which the message
        // says is not serialized, so the function must run in a client context.
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendTakeSnapshot requires RecipeMultiblendSharedState");

        // The cast throws if the pass-through object is of another type. Every later step reads
        // this state object and appends to it.
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;

        // The check follows FromJson, so JSON that deserializes to null is rejected here.
        var snapshotArg = args.Json.FromJson<RecipeMultiblendTakeSnapshotArg>();
        Ensure.That(snapshotArg != null, "SharedFunction RecipeMultiblendTakeSnapshot requires RecipeMultiblendTakeSnapshotArg");

        // Awaited before any value is read, so the status, constraints and formula data captured
        // below come from the synced state.
        await sharedState.SyncDataForOptimization();

        DateTime dateTimeOfSnapshot = DateTime.Now;
        string optimizationStatusName = sharedState.ProjectOptimizationStatus.Name;
        string description = snapshotArg.Description;
        int? nutrientSelectionTableId = snapshotArg.NutrientSelectionTableId;
        bool usesLoadedResults = snapshotArg.UsesLoadedResults;
        // Recipe constraints are recorded per dimension only when the snapshot is not built from
        // loaded results. The same flag decides in TakeMainSnapshot whether nutrient selections
        // come from the selection table or from each formula's own constraints.
        bool withLocalConstraints = !snapshotArg.UsesLoadedResults;
        var snapshotContext = new RecipeMultiblendSnapshotContext(dateTimeOfSnapshot, optimizationStatusName, description, usesLoadedResults);
        // The context is added before any data entry. The per-site, per-dimension and project
        // lists below each receive one entry for this run.
        sharedState.Snapshots.SnapshotContexts.Add(snapshotContext);

        var dimensionHelper = new RecipeMultiblendDimensionHelper(Entity);
        var materialsHelper = new RecipeMultiblendMaterialsHelper(BusinessServices, sharedState, Entity);

        // For an infeasible run the material, market and stock visual consumptions are set to 0
        // before anything reads them, so the snapshot stores 0 rather than their current values.
        // Consolidated constraints are not zeroed; their visual values are recalculated on the
        // next step.
        if (optimizationStatusName == BestmixFormulaOptimizationStatus.Infeasible.Name)
        {
            Entity.MaterialConstraints.ForEach(x => x.VisualConsumption = 0);
            Entity.MaterialMarketConstraints.ForEach(x => x.VisualConsumption = 0);
            Entity.MaterialStockConstraints.ForEach(x => x.VisualConsumption = 0);
        }


        // Recalculates the consolidated constraints once for the whole project, before the
        // per-site loops read consolidated consumption values.
        await materialsHelper.CalculateMinMaxConsumptionAndSensitivityVisualValues(Entity.ConsolidatedMaterialConstraints);

        // A multi-dimension project snapshots the dimensions the helper lists starting from the
        // first dimension. A single-dimension project snapshots only the current dimension.
        var dimensionIds = Entity.IsMultiDimension
            ? dimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId)
            : new List<int> { sharedState.CurrentDimensionId };

        // A null DimensionId is grouped as 0. For example, constraints with DimensionId null, 0
        // and 12 give key 0 with two items and key 12 with one. The loop looks up the mapped id
        // the same way, so a null mapping reads key 0.
        Dictionary<int, List<FormulaProjectConsolidatedMaterialConstraint>> groupedConsolidatedMaterialConstraints = Entity.ConsolidatedMaterialConstraints
            .GroupBy(x => x.DimensionId ?? 0)
            .ToDictionary(x => x.Key, x => x.ToList());

        NutrientSelectionValueCollection? nutrientSelectionValues = null;
        // Without a table id the selection stays null. TakeMainSnapshot only reads it when
        // usesLoadedResults is true.
        if (nutrientSelectionTableId.HasValue)
        {
            nutrientSelectionValues = sharedState.NutrientSelectionTablesById.GetValueForKey(nutrientSelectionTableId.Value).NutrientSelectionValues;
        }

        var hasMinMaxLowerUpperLimit = new HasMinMaxLowerUpperLimit(BusinessServices,
            sharedState.GetSolverModelOptimizationType(),
            Entity.UseLocalLowerUpperLimits);

        // Each dimension gets its dimension data, its per-site entries and its per-dimension entry
        // before the next dimension starts.
        foreach (var dimensionId in dimensionIds)
        {
            // recipe i hipo podaci u seu dimenziju refreshovani i smesteni u DimensionsById, iz baze
            RecipeMultiblendDimensionData dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);


            // The mapped id, not the iterated id, selects the consolidated constraint group here.
            // It also selects the material constraint lookups in TakeMainSnapshot and the formulas
            // checked for Production in GetMainRecipeIdsForSnapshot.
            int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);
            // If the lookup gives null, InitializeSnapshotsForSite leaves every site's
            // consolidated list empty.
            var consolidatedMaterialConstraints = groupedConsolidatedMaterialConstraints.GetValueForKey(mappedDimensionId ?? 0);

            Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite> snapshotsForDimensionBySiteId = sharedState.Snapshots.SnapshotsBySiteIdByDimensionId.GetValueForKey(dimensionId);
            // The per-site layout (which formulas, materials and info names a site shows) is built
            // only the first time a dimension is seen. Later runs reuse it from the shared state.
            if (snapshotsForDimensionBySiteId == null)
            {
                snapshotsForDimensionBySiteId = await InitializeSnapshots(Entity, sharedState, materialsHelper, dimensionId, consolidatedMaterialConstraints);
            }

            // The full per-site snapshot, with dimension data and the nutrient selection for this
            // run.
            await TakeMainSnapshot(Entity, usesLoadedResults, dimensionId, dimensionHelper, materialsHelper, snapshotArg, snapshotsForDimensionBySiteId, sharedState, dimensionData, nutrientSelectionValues, hasMinMaxLowerUpperLimit);

            var snapshotsForDimension = sharedState.Snapshots.SnapshotsByDimensionId.GetValueForKey(dimensionId);
            if (snapshotsForDimension == null)
            {
                // Same first-use creation for the per-dimension list; this overload only registers
                // an empty container.
                snapshotsForDimension = InitializeSnapshots(sharedState, dimensionId);
            }
            TakeSnapshotForDimension(withLocalConstraints, dimensionId, mappedDimensionId, snapshotsForDimension, dimensionData);
        }

        // Runs after the loop because the global layout is derived from the per-dimension site
        // dictionaries that the loop may have just created.
        if (Entity.IsMultiDimension)
        {
            Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite> snapshotsForDimensionBySiteId =  sharedState.Snapshots.SnapshotsBySiteIdByDimensionId.GetValueForKey(globalDimensionId);
            // Built only once, and only when at least one dimension already has a site dictionary,
            // because InitializeSnapshotsForGlobalDimension starts from the first of them.
            if (snapshotsForDimensionBySiteId == null && sharedState.Snapshots.SnapshotsBySiteIdByDimensionId.Any())
            {
                snapshotsForDimensionBySiteId = InitializeSnapshotsForGlobalDimension(sharedState.Snapshots.SnapshotsBySiteIdByDimensionId);
            }
            // Called without dimension data, so no recipes are snapshotted and both the list
            // dimension and the pricelist are null. Only info on top, material values and
            // consolidated values are filled for the global dimension's sites.
            await TakeMainSnapshot(Entity, usesLoadedResults, globalDimensionId, dimensionHelper, materialsHelper, snapshotArg, snapshotsForDimensionBySiteId, sharedState);
        }

        // This runs after all per-dimension snapshots have been taken and appends the run's
        // RecipeMultiblendSnapshotData entry with the project constraints.
        TakeMultiblendConstraintsSnapshot(Entity, snapshotArg, sharedState);

        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Builds and registers one dimension's per-site layout. Every site with a solution at any
    /// level gets an entry. Only main-level sites with a solution, plus the global site, are
    /// flagged for main formulas.
    /// </summary>
    private async Task<Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite>> InitializeSnapshots(RecipeMultiblend entity, 
        RecipeMultiblendSharedState sharedState, 
        RecipeMultiblendMaterialsHelper materialsHelper,
        int dimensionId,
        List<FormulaProjectConsolidatedMaterialConstraint>? consolidatedMaterialConstraints )
    {
        // The dimension's material lookup, used to choose which materials each main site lists.
        var recipesAndSitesByMaterialTypedId = await materialsHelper.GetRecipesAndSitesByMaterialTypedId(dimensionId);
        var recipeIdsThatParticipate = sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.MainRecipeIdsThatParticipateByDimensionId.GetValueForKey(dimensionId);
        // Keeps only the main formulas whose recipe id the materials cache lists as participating
        // in this dimension.
        List<FormulaData> mainFormulas = sharedState.Dimensions.GetMainFormulasWithoutSyncData(entity, dimensionId)
            .Where(formula => recipeIdsThatParticipate.Contains(formula.RecipeId))
            .ToList();

        // Main-level sites plus -1 are the flagged ones. For example, main sites {1} and all sites
        // {1,2} give entries for 1, 2 and -1, with 1 and -1 flagged.
        var sitesIdsThatParticipate = sharedState.Dimensions.GetSiteIds(entity, dimensionId, multiLevel: false, solutionAvailable: true);
        sitesIdsThatParticipate.Add(globalSiteId);

        // The multi-level site list decides which sites get an entry at all.
        var allSitesIds = sharedState.Dimensions.GetSiteIds(entity, dimensionId, multiLevel: true, solutionAvailable: true);
        allSitesIds.Add(globalSiteId);

        var snapshotsBySiteIds = new Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite>();

        foreach (var siteId in allSitesIds)
        {
            var isSiteForMainFormula = sitesIdsThatParticipate.Contains(siteId);
            var snapshosForDimensionAndSite = InitializeSnapshotsForSite(
                siteId,
                isSiteForMainFormula,
                mainFormulas,
                recipesAndSitesByMaterialTypedId,
                consolidatedMaterialConstraints,
                sharedState
            );
            snapshotsBySiteIds[siteId] = snapshosForDimensionAndSite;
        }

        // Stored before returning so later runs find this layout instead of rebuilding it.
        sharedState.Snapshots.SnapshotsBySiteIdByDimensionId[dimensionId] = snapshotsBySiteIds;
        return snapshotsBySiteIds;
    }

    /// <summary>
    /// Property <see cref="RecipeMultiblendSnapshotsForDimensionAndSite.MaterialsForMaterialsTabs"/> must have none null value if<br />
    ///     - <paramref name="isSiteForMainFormula"/> is true.
    /// If it is false property can have null or new if there is site specific main recipe.<br />
    /// Property <see cref="RecipeMultiblendSnapshotsForDimensionAndSite.MaterialsForConsolidatedTab"/> must have non null value if<br />
    ///     - <paramref name="consolidatedMaterialConstraints"/> has at least one with <see cref="FormulaProjectConsolidatedMaterialConstraint.SiteId"/> equals to given site id
    /// </summary>
    public RecipeMultiblendSnapshotsForDimensionAndSite InitializeSnapshotsForSite(int siteId,
        bool isSiteForMainFormula,
        List<FormulaData> mainFormulas,
        Dictionary<NorrorelTypedId, RecipeMultiblendMaterialForDimension> recipesAndSitesByMaterialTypedId,
        List<FormulaProjectConsolidatedMaterialConstraint>? consolidatedMaterialConstraints,
        RecipeMultiblendSharedState sharedState
        )
    {
        // These three lists stay null for a site that is not a main-formula site. Only the
        // consolidated list is always created.
        List<string>? infoOnTopPropertyNames = null;
        List<NorrorelTypedId>? formulasTypedIds = null;
        List<NorrorelTypedId>? recipesTypedIds = null;
        var materialsForConsolidatedTab = new List<NorrorelTypedId>();
        if (consolidatedMaterialConstraints != null)
        {
            // Adds the material once per matching constraint, with no de-duplication, so two
            // constraints of one site on one material add it twice.
            consolidatedMaterialConstraints
                .Where(constraint => constraint.SiteId == siteId)
                .ForEach(constraint => materialsForConsolidatedTab.Add(constraint.MaterialTypedId));
        }

        if (isSiteForMainFormula)
        {
            // Info names come from the project template and are the same for every main site.
            infoOnTopPropertyNames = new List<string>();
            foreach (var extraInformation in sharedState.ProjectTemplate.ExtraGeneralParameterInformationValues)
            {
                if (extraInformation.ShowOnTop)
                {
                    infoOnTopPropertyNames.Add(extraInformation.InformationOnTopProperty.Name);
                }
            }

            // The global site takes all participating main formulas; any other site takes only
            // formulas of its own site.
            formulasTypedIds = mainFormulas
                .Where(formulaForDimension => siteId == globalSiteId || formulaForDimension.SiteId == siteId)
                .Select(formulaForDimension => formulaForDimension.Model.TypedId)
                .ToList();

            // A material is listed if it occurs at main level and, for a real site, has an entry
            // for that site in ParticipatingMainRecipeIdsWithSiteId. For example, a material used
            // only by a recipe at site 2 appears for sites 2 and -1 but not for site 1.
            recipesTypedIds = recipesAndSitesByMaterialTypedId.Values
                    .Where(materialForDimension => materialForDimension.HasMainLevelOccurrence
                        && (siteId == globalSiteId || materialForDimension.ParticipatingMainRecipeIdsWithSiteId.Any(x => x.SiteId == siteId)))
                    .Select(materialForDimension => materialForDimension.MaterialTypedId)
                    .ToList();
        }

        var snapshosForDimensionAndSite = new RecipeMultiblendSnapshotsForDimensionAndSite(
            infoOnTopPropertyNames,
            formulasTypedIds,
            recipesTypedIds,
            materialsForConsolidatedTab,
            isSiteForMainFormula
            );

        return snapshosForDimensionAndSite;
    }

    /// <summary>
    /// Creates and registers the empty per-dimension container that TakeSnapshotForDimension
    /// appends to.
    /// </summary>
    private RecipeMultiblendSnapshotsForDimension InitializeSnapshots(RecipeMultiblendSharedState sharedState,
        int dimensionId)
    {
        var snapshotsForDimension = new RecipeMultiblendSnapshotsForDimension();

        sharedState.Snapshots.SnapshotsByDimensionId[dimensionId] = snapshotsForDimension;
        return snapshotsForDimension;
    }

    /// <summary>
    /// Appends one data entry for this run to every site of the dimension. For main-formula sites
    /// it then fills, in order: per-recipe nutrient analysis, price and composition; info on top;
    /// consumption, market, stock and contract-stock values; and consolidated values.
    /// </summary>
    private async Task TakeMainSnapshot(
        RecipeMultiblend recipeMultiblend,
        bool usesLoadedResults,
        int dimensionId,
        RecipeMultiblendDimensionHelper dimensionHelper,
        RecipeMultiblendMaterialsHelper materialsHelper,
        RecipeMultiblendTakeSnapshotArg snapshotArg,
        Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite> snapshotsForDimensionBySiteId,
        RecipeMultiblendSharedState sharedState,
        RecipeMultiblendDimensionData? dimensionData = null,
        IEnumerable<NutrientSelectionValue>? nutrientSelectionValues = null,
        HasMinMaxLowerUpperLimit? hasMinMaxLowerUpperLimit = null)
    {
        // One argument is shared by every site in this call; only the dimension and site change
        // between info-on-top calculations.
        var calculateInfoOnTopArg = new MultiblendCalculateInfoOnTopData(null, null, null, null, false, 4, recipeMultiblend.CompareWithProduction);

        var extraInfoOnTopHelper = new MultiblendExtraInfoOnTopHelper(recipeMultiblend, BusinessServices);
        // The global dimension has no ListDimension, so info on top is built with a null dimension
        // there.
        var listDimension = dimensionId == globalDimensionId ? null : BusinessServices.ListObjectCache.Get<ListDimension>(dimensionId);

        // Without dimension data, as for the global dimension, there is no pricelist either.
        var listIngredientPricelist = dimensionData == null ? null : BusinessServices.ListObjectCache.Get<ListIngredientPricelist>(dimensionData.IngredientPricelistId);
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

        foreach (var siteId in snapshotsForDimensionBySiteId.Keys)
        {
            var snapshotsForDimensionAndSiteBySiteId = snapshotsForDimensionBySiteId[siteId];

            // Every site gets an entry for this run, so the comparison rows can read the runs by
            // the index of their snapshot context.
            RecipeMultiblendSnapshotDataForDimensionAndSite snapshotForDimensionAndSite = new RecipeMultiblendSnapshotDataForDimensionAndSite();
            snapshotsForDimensionAndSiteBySiteId.Snapshots.Add(snapshotForDimensionAndSite);

            // Non-main sites keep their empty entry, so their list still grows by one per run.
            if (!snapshotsForDimensionAndSiteBySiteId.IsSiteForMainFormula)
                continue;

            // Without dimension data, as for the global dimension, the site has no formulas of its
            // own; the global recipes tab lists none.
            IEnumerable<FormulaData> participatingMainFormulas;

            // The literal -1 equals globalSiteId. The global site takes every non-fixed recipe of
            // the dimension; any other site takes only its own.
            if (siteId == -1)
            {
                // The pattern needs dimension data with at least one formula; otherwise the site
                // snapshots no recipes.
                participatingMainFormulas = dimensionData is { Formulas.Count: > 0 }
                    ? dimensionData.Formulas.Values.Where(x => x.IsRecipe && !x.IsFixed)
                    : [];
            }
            else
            {
                participatingMainFormulas = dimensionData is { Formulas.Count: > 0 }
                    ? dimensionData.Formulas.Values.Where(x => x.IsRecipe && !x.IsFixed && x.SiteId == siteId)
                    : [];
            }

            foreach (var mainFormula in participatingMainFormulas)
            {
                // With loaded results, the table rows for the formula's animal type are copied
                // into new objects keyed by nutrient; ToDictionary throws if two such rows share a
                // nutrient id. Without loaded results, the dictionary starts empty and the
                // formula's own constraints fill it.
                var nutrientSelectionValuesByNutrientId = usesLoadedResults
                    ? nutrientSelectionValues?
                                .Where(x => x.AnimalTypeIds.Contains(mainFormula.Model.ListFormula.AnimalTypeId))
                                .ToDictionary(x => x.NutrientId, x => new NutrientSelectionValue
                                {
                                    NutrientId = x.NutrientId,
                                    Sequence = x.Sequence,
                                    Absolute = x.Absolute,
                                    OnProduct = x.OnProduct,
                                    OnDryMatter = x.OnDryMatter,
                                    OnReferenceNutrient = x.OnReferenceNutrient
                                })
                    : new Dictionary<int, NutrientSelectionValue>();

                if (!usesLoadedResults)
                {
                    // Each constraint sets the flag for its type. For example, nutrient 5
                    // constrained Absolute and OnDM and nutrient 7 constrained OnProduct give
                    // entries 5 {Absolute, OnDM} and 7 {OnProduct}, both with Sequence
                    // int.MaxValue. A constraint of any other type adds the nutrient with no flag
                    // set.
                    foreach (var nutrientConstraint in mainFormula.NutrientConstraints)
                    {
                        var nutrientValue = nutrientSelectionValuesByNutrientId.GetValueForKey(nutrientConstraint.NutrientId);
                        if (nutrientValue == null)
                        {
                     // setuje se na max vrednost da u dijalogu ne bude preskocen ni jedan
                            nutrientValue = new NutrientSelectionValue
                            {
                                NutrientId = nutrientConstraint.NutrientId,
                                Sequence = int.MaxValue
                            };
                            nutrientSelectionValuesByNutrientId.Add(nutrientConstraint.NutrientId, nutrientValue);
                        }

                        if (nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
                        {
                            nutrientValue.Absolute = true;
                        }
                        else if (nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnProduct.Name)
                        {
                            nutrientValue.OnProduct = true;
                        }
                        else if (nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnDM.Name)
                        {
                            nutrientValue.OnDryMatter = true;
                        }
                        else if (nutrientConstraint.ConstraintTypeName == BestmixFormulaNutrientValueType.OnRef.Name)
                        {
                            nutrientValue.OnReferenceNutrient = true;
                        }
                    }
                }

                // Constraint types used anywhere in the formula. A selected type is reported only
                // if the formula constrains some nutrient with that type, not necessarily this
                // nutrient.
                var nutrientConstraintsHash = mainFormula.NutrientConstraints.Select(x => x.ConstraintTypeName).ToHashSet();

                var snapshotAnalysisDataList = new List<SnapshotAnalysisNodeData>();
                foreach (var nutrientValueSelection in nutrientSelectionValuesByNutrientId.Values)
                {
                    // Nutrients that are missing from the formula's analysis produce no rows.
                    var n = mainFormula.Analysis.GetByNutrientId(nutrientValueSelection.NutrientId);
                    if (n == null) continue;

                    // Nutrients whose supply comes from an equation report the supply display
                    // values. All others report the plain display values, with the same four
                    // checks.
                    if (n.SupplyFromEquation != null && n.SupplyFromEquation == true)
                    {
                        // Absolute rows use the absolute decimal count; the three relative types
                        // use the weight-base count.
                        if (nutrientValueSelection.Absolute && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.Absolute.Name) && n.DisplaySupplyValueAbsolute?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.Absolute, n.DisplaySupplyValueAbsolute.Value, n.NutrientDisplayFormatter.AbsoluteNumberOfDecimals));
                        }
                        if (nutrientValueSelection.OnProduct && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.OnProduct.Name) && n.DisplaySupplyValueOnProduct?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.OnProduct, n.DisplaySupplyValueOnProduct.Value, n.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                        }
                        if (nutrientValueSelection.OnDryMatter && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.OnDM.Name) && n.DisplaySupplyValueOnDryMatter?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.OnDM, n.DisplaySupplyValueOnDryMatter.Value, n.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                        }
                        if (nutrientValueSelection.OnReferenceNutrient && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.OnRef.Name) && n.DisplaySupplyValueOnReferenceNutrient?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.OnRef, n.DisplaySupplyValueOnReferenceNutrient.Value, n.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                        }
                    }
                    else
                    {
                        if (nutrientValueSelection.Absolute && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.Absolute.Name) && n.DisplayValueAbsolute?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.Absolute, n.DisplayValueAbsolute.Value, n.NutrientDisplayFormatter.AbsoluteNumberOfDecimals));
                        }
                        if (nutrientValueSelection.OnProduct && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.OnProduct.Name) && n.DisplayValueOnProduct?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.OnProduct, n.DisplayValueOnProduct.Value, n.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                        }
                        if (nutrientValueSelection.OnDryMatter && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.OnDM.Name) && n.DisplayValueOnDryMatter?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.OnDM, n.DisplayValueOnDryMatter.Value, n.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                        }
                        if (nutrientValueSelection.OnReferenceNutrient && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.OnRef.Name) && n.DisplayValueOnReferenceNutrient?.Value != null)
                        {
                            snapshotAnalysisDataList.Add(new SnapshotAnalysisNodeData(nutrientValueSelection.NutrientId, BestmixFormulaNutrientValueType.OnRef, n.DisplayValueOnReferenceNutrient.Value, n.NutrientDisplayFormatter.WeightBaseNumberOfDecimals));
                        }
                    }
                }

                // Sorted by the selection's Sequence. OrderBy is stable, so the rows of one
                // nutrient, and all nutrients at int.MaxValue, keep the order they were added in.
                snapshotAnalysisDataList = snapshotAnalysisDataList.OrderBy(x => nutrientSelectionValuesByNutrientId[x.NutrientId].Sequence).ToList();

                var formulaTypedId = mainFormula.Model.TypedId;
                // Analysis, price and composition are all keyed by the formula's typed id in this
                // run's site entry.
                snapshotForDimensionAndSite.RecipeAnalysisByFormulaTypedId[formulaTypedId] = snapshotAnalysisDataList;
                snapshotForDimensionAndSite.RecipePricesByFormulaTypedId[formulaTypedId] = mainFormula.VisualMultiblendPrice;

                // The composition is kept per node of the formula's material tree.
                var visualAmountsMainByNodeId = dimensionData!.DimensionFormulaRelatedData.VisualAmountsMainByMainFormulaTypedId.GetValueForKey(formulaTypedId);
                // The null-forgiving dimensionData above holds because formulas are iterated only
                // when dimensionData is non-null. A formula without visual amounts gets an empty
                // composition.
                snapshotForDimensionAndSite.RecipeCompositionByFormulaTypedId[formulaTypedId] = visualAmountsMainByNodeId == null
                    ? new Dictionary<int, SnapshotCompositionNodeData>()
                    : visualAmountsMainByNodeId.ToDictionary(x => x.Key, x => new SnapshotCompositionNodeData(x.Value));
            }

            // Extra info on top is calculated once per site of the dimension.
            if (snapshotsForDimensionAndSiteBySiteId.PropertyNamesForInfoOnTop != null)
            {
                // Runs only for sites whose layout has info names. For the global dimension, the
                // list dimension and pricelist passed below are null.
                var infoOnTopResult = await extraInfoOnTopHelper.CalculateInfoOnTopResults(sharedState, calculateInfoOnTopArg, dimensionId, siteId);
                foreach (var extraInformation in extraInfoOnTopHelper.BuildInfoOnTopTypedValues(infoOnTopResult, listDimension!, listIngredientPricelist!))
                {
                    var propertyName = extraInformation.InformationOnTopProperty?.Name;
                    // Only properties named in the site's layout are kept; values without a
                    // property are dropped.
                    if (propertyName != null && snapshotsForDimensionAndSiteBySiteId.PropertyNamesForInfoOnTop.Contains(propertyName))
                    {
                        snapshotForDimensionAndSite.InfoOnTopValuesByPropertyName[propertyName] = extraInformation;
                    }
                }
            }

            // The null fallback makes a layout without a material list add no rows.
            foreach (var materialTypedId in snapshotsForDimensionAndSiteBySiteId.MaterialsForMaterialsTabs ?? new List<NorrorelTypedId>())
            {
                // Each GetOrCreate call takes the material, site and mapped dimension id. Only
                // VisualConsumption of the returned constraint is stored.
                snapshotForDimensionAndSite.ConsumptionValuesByMaterialTypedId[materialTypedId] = materialsHelper.GetOrCreateMaterialConsumptionConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null).VisualConsumption;
                snapshotForDimensionAndSite.MarketValuesByMaterialTypedId[materialTypedId] = materialsHelper.GetOrCreateMaterialMarketConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null).VisualConsumption;
                snapshotForDimensionAndSite.StockValuesByMaterialTypedId[materialTypedId] = materialsHelper.GetOrCreateMaterialStockConstraintForSite(BestmixStockSubType.Stock, materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null).VisualConsumption;
                snapshotForDimensionAndSite.ContractStockValuesByMaterialTypedId[materialTypedId] = materialsHelper.GetOrCreateMaterialStockConstraintForSite(BestmixStockSubType.Contract, materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null, null).VisualConsumption;
            }

            // Consolidated values are read for every material in the site's consolidated list,
            // separately from the materials tab list.
            foreach (var materialTypedId in snapshotsForDimensionAndSiteBySiteId.MaterialsForConsolidatedTab)
            {
                snapshotForDimensionAndSite.ConsolidatedConsumptionValuesByMaterialTypedId[materialTypedId] = materialsHelper.GetOrCreateMaterialConsolidatedConsumptionConstraintForSite(materialTypedId, siteId, mappedDimensionId, solutionAvailable: true, null).VisualConsumption;
            }
        }

        // In single-dimension mode the material constraint visual values are also refreshed here.
        if (!Entity.IsMultiDimension)
        { // u slucaju single dimension refreshujemo i opterecenje materialnih constraint getter-a
            // This runs after the site loop has read the material visual values, so the snapshot
            // holds the values from before this recalculation.
            await materialsHelper.CalculateMinMaxConsumptionAndSensitivityVisualValues(Entity.MaterialConstraints);
        }
    }

    /// <summary>
    /// Appends this run's per-dimension entry. Multiblend prices are always stored; recipe
    /// constraints are stored only when local constraints are requested.
    /// </summary>
    private void TakeSnapshotForDimension(bool withLocalConstraints, 
        int dimensionId, 
        int? mappedDimensionId, 
        RecipeMultiblendSnapshotsForDimension snapshotsForDimension, 
        RecipeMultiblendDimensionData dimensionData )
    {
        RecipeMultiblendSnapshotDataForDimension snapshotDataForDimension = new RecipeMultiblendSnapshotDataForDimension();
        snapshotsForDimension.Snapshots.Add(snapshotDataForDimension);

        if (withLocalConstraints)
        {
            var formulaDatasCollection = dimensionData.Formulas.Values;
            // Leaves out recipes whose main recipe is not in the forecast set or is a Production
            // recipe.
            HashSet<int> mainRecipeIdsForSnapshot = GetMainRecipeIdsForSnapshot(dimensionId, mappedDimensionId, dimensionData);
            foreach (var recipe in GetParticipatingRecipes(dimensionData, formulaDatasCollection, mainRecipeIdsForSnapshot))
            {
                snapshotDataForDimension.RecipeConstraintsByFormulaTypedId[recipe.Model.TypedId] = new SnapshotFormulaConstraintsData(recipe);
            }
        }

        snapshotDataForDimension.MultiblendPricesData = new SnapshotMultiblendPricesData(dimensionData);
    }

    /// <summary>
    /// Main recipe ids that the forecast lets participate in this dimension, minus those whose
    /// formula in the mapped dimension has the Production optimization type.
    /// </summary>
    private HashSet<int> GetMainRecipeIdsForSnapshot(int dimensionId,
        int? mappedDimensionId,
        RecipeMultiblendDimensionData dimensionData)
    {
        var forecastHelper = new MultiblendForecastHelper(Entity, dimensionData.ForecastList);
        var mainRecipeIdsForSnapshot = forecastHelper.GetMainRecipeIdsThatParticipate(dimensionId, false, false); // ne iterativno ovde jer je iterirano u petlji u petlji iznad

        // ToDictionary throws if two formulas of the mapped dimension share an id.
        var optimizationTypeNameByRecipeId = Entity.Formulas
            .Where(x => x.DimensionId == mappedDimensionId)
            .ToDictionary(x => x.Id, x => x.OptimizationTypeName);
        // For example, forecast ids {3, 4} with formula 4 of type Production leave {3}.
        mainRecipeIdsForSnapshot.RemoveWhere(id => optimizationTypeNameByRecipeId.GetValueForKey(id) == BestmixMultiblendOptimizationType.Production.Name);
        return mainRecipeIdsForSnapshot;
    }

    /// <summary>
    /// A main recipe is kept if its own id is in the set. An included recipe is kept if any main
    /// recipe that includes it is in the set. Fixed formulas and non-recipes are never kept.
    /// </summary>
    private static IEnumerable<FormulaData> GetParticipatingRecipes(RecipeMultiblendDimensionData dimensionData, 
        ICollection<FormulaData> formulas, 
        HashSet<int> mainRecipeIdsForSnapshot)
    {
        return formulas.Where(x => x.IsRecipe && !x.IsFixed && (x.IsMainFormula
                                                                    ? mainRecipeIdsForSnapshot.Contains(x.Id)
                                                                    : dimensionData.DimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.GetValueForKey(x.Id).Any(id => mainRecipeIdsForSnapshot.Contains(id))));
    }

    /// <summary>
    /// Unlike the per-dimension and per-site entries, this one is stored once per run, with
    /// constraints built from the entity and the snapshot argument.
    /// </summary>
    private void TakeMultiblendConstraintsSnapshot(RecipeMultiblend recipeMultiblend,
        RecipeMultiblendTakeSnapshotArg snapshotArg,
        RecipeMultiblendSharedState sharedState)
    {
        var snapshotData = new RecipeMultiblendSnapshotData();
        sharedState.Snapshots.Snapshots.Add(snapshotData);
        snapshotData.MultiblendConstraintsData = new SnapshotMultiblendConstraintsData(recipeMultiblend, snapshotArg);
    }

    /// <summary>
    /// Builds the aggregate layout for the global dimension from every dimension's layout,
    /// registers it under -1 and returns it.
    /// </summary>
    private static Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite> InitializeSnapshotsForGlobalDimension(
        Dictionary<int, Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite>> snapshotsBySiteIdByDimensionId)
    {
        var snapshotsBySiteId = new Dictionary<int, RecipeMultiblendSnapshotsForDimensionAndSite>();

        // First needs a non-empty dictionary, which Execute checks with Any. The global-site info
        // names of whichever dimension enumerates first are reused for every site.
        var anySnapshotsBySiteId = snapshotsBySiteIdByDimensionId.Values.First();
        var anySnapshotsForGlobalSite = anySnapshotsBySiteId.GetValueForKey(globalSiteId);

        // Union of site ids across dimensions. For example, dimension 10 with sites {1, -1} and
        // dimension 20 with sites {2, -1} give 1, -1 and 2.
        var allSitesIds = snapshotsBySiteIdByDimensionId.Values.SelectMany(x => x.Keys).ToHashSet();
        foreach (var siteId in allSitesIds)
        {
            // When the first dimension has a global-site entry, every site shares this same list
            // instance.
            var infoOnTopPropertyNames = anySnapshotsForGlobalSite?.PropertyNamesForInfoOnTop ?? new List<string>();
            // No formulas are listed for the global dimension, matching TakeMainSnapshot, which
            // snapshots no recipes without dimension data.
            var formulasTypedIds = new List<NorrorelTypedId>();

            // Ova provera je posebno vazna kada je optimizacija trenutno u toku, jer se u tom trenutku kreira snapshot koji se posle upise u bazu.
            // U bio kom drugom slucaju svi dimeziono-sajt parovi moraju da imaju taj kljuc, jer se on setuje u InitializeSnapshots koju zove TakeSnapshot i to
            // slobodno moze da se pretpostavi da je slucaj u svim drugim slucajevima, a ta InitializeSnapshots kreira snapshot za sve siteId-je.
            var mainMaterialsTypedIds = snapshotsBySiteIdByDimensionId.Values
                .Where(snapshotsBySiteId => snapshotsBySiteId.ContainsKey(siteId) && snapshotsBySiteId[siteId].IsSiteForMainFormula && snapshotsBySiteId[siteId].MaterialsForMaterialsTabs != null)
                .SelectMany(snapshotsBySiteId => snapshotsBySiteId[siteId].MaterialsForMaterialsTabs!)
                .Distinct()
                .ToList();
            // Consolidated materials are merged from every dimension that has this site, without
            // duplicates.
            var consolidatedMaterialsTypedIds = snapshotsBySiteIdByDimensionId.Values
                .Where(snapshotsBySiteId => snapshotsBySiteId.ContainsKey(siteId))
                .SelectMany(snapshotsBySiteId => snapshotsBySiteId[siteId].MaterialsForConsolidatedTab)
                .Distinct()
                .ToList();
            // A site counts as main if it has info names or any material. Because the info names
            // are shared, a non-empty name list flags every site.
            bool isSiteForMainFormula = infoOnTopPropertyNames.Any() || mainMaterialsTypedIds.Any();
            var snapshotsForDimensionAndSiteBySiteId = new RecipeMultiblendSnapshotsForDimensionAndSite(
                infoOnTopPropertyNames,
                formulasTypedIds,
                mainMaterialsTypedIds,
                consolidatedMaterialsTypedIds,
                isSiteForMainFormula
            );

            snapshotsBySiteId[siteId] = snapshotsForDimensionAndSiteBySiteId;
        }

        // Registered so later runs reuse it; Execute does not rebuild it when more dimensions
        // appear later.
        snapshotsBySiteIdByDimensionId[globalDimensionId] = snapshotsBySiteId;
        return snapshotsBySiteId;
    }
}
