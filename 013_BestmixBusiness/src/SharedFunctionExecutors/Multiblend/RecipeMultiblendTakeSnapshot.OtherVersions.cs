// TakeMainSnapshot of another generation of RecipeMultiblendTakeSnapshot, kept here unchanged: built on snapshot and
// info-on-top members that exist nowhere in the tree (CalculateInfoOnTop, CalculateMaterialConstraintVisualValuesAndRankings,
// CreateMaterialSnapshotData, MultiblendRecipeSnapshotData.Recipe/RecipeNameOfCurrentDecision, DimensionSiteRelatedData.SiteMapping,
// DomainObjectFactory ...). RecipeMultiblendTakeSnapshot.cs holds the version that builds. This file is left out of the build.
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

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

/// <summary>
/// Builds read-only snapshot data for a multiblend recipe: per dimension and site, the main
/// formulas' costs, selected nutrient values, information on top and material rows, stored in the
/// shared state's snapshot list.
/// </summary>
public class RecipeMultiblendTakeSnapshot : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    /// <summary>
    /// Fills snapshots only for the sites flagged as main-formula sites and appends each site's
    /// result to the last entry of sharedState.Snapshots.Snapshots, so the caller must add that
    /// entry for this dimension first. dimensionData, nutrientSelectionValues and
    /// hasMinMaxLowerUpperLimit may be null; without dimensionData, formulas are rebuilt from
    /// shared state by id and no information on top is calculated.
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
        // One argument object serves every formula of every site: NutrientSelectionValues is set
        // once here, while FormulaId, RecipeId and SiteId are overwritten before each
        // CalculateInfoOnTop call.
        var calculateInfoOnTopArg = new MultiblendCalculateInfoOnTopData
        {
            NutrientSelectionValues = nutrientSelectionValues
        };

        var extraInfoOnTopHelper = new MultiblendExtraInfoOnTopHelper(BusinessServices, sharedState);
        // The dimension and price-list list objects are created once and shared by every material
        // row below, which dereferences them with the null-forgiving operator.
        var listDimension = (ListDimension?)BusinessServices.DomainObjectFactory.Create(nameof(ListDimension), dimensionId);

        var listIngredientPricelist = (ListIngredientPricelist?)BusinessServices.DomainObjectFactory.Create(nameof(ListIngredientPricelist), sharedState.PricelistId);
        // A null mapped dimension id, like a null dimensionData, leaves the consolidated
        // constraint list of each site empty.
        int? mappedDimensionId = dimensionHelper.GetMappedDimensionId(dimensionId);

        // Sites not flagged IsSiteForMainFormula are skipped and get no snapshot entry at all.
        foreach (var siteId in snapshotsForDimensionBySiteId.Keys)
        {
            var snapshotsForDimensionAndSiteBySiteId = snapshotsForDimensionBySiteId[siteId];

            if (!snapshotsForDimensionAndSiteBySiteId.IsSiteForMainFormula)
                continue;

            RecipeMultiblendSnapshotDataForDimensionAndSite snapshotForDimensionAndSite = new RecipeMultiblendSnapshotDataForDimensionAndSite();
            var infoOnTopData = new InfoOnTopData();

            // Stays null whenever dimensionData is null, which later turns off the
            // information-on-top calculation for every formula of this site.
            int? mappedSiteId = dimensionData?.DimensionSiteRelatedData.SiteMapping.GetMappedSiteId(siteId);

            var consolidatedMaterialConstraintsForSite = dimensionData == null || mappedDimensionId == null
                ? new List<FormulaProjectConsolidatedMaterialConstraint>()
                : Entity.ConsolidatedMaterialConstraints.Where(constraintForOutput => constraintForOutput.DimensionId == mappedDimensionId && constraintForOutput.SiteId == siteId).ToList();
            IEnumerable<FormulaData> participatingMainFormulas;

            // Site id -1 takes formulas of every site, while a real site id keeps only formulas
            // whose SiteId matches it.
            if (siteId == -1)
            {
                snapshotForDimensionAndSite.PropertyNamesForInfoOnTop = snapshotsForDimensionAndSiteBySiteId.PropertyNamesForInfoOnTop!;
                snapshotForDimensionAndSite.TypedIdsOfMaterialsForMaterialsTabs = snapshotsForDimensionAndSiteBySiteId.MaterialsForMaterialsTabs!;
                snapshotForDimensionAndSite.TypedIdsOfMaterialsForConsolidatedTab = snapshotsForDimensionAndSiteBySiteId.MaterialsForConsolidatedTab!;
                // Matches only a non-null dimensionData with at least one formula; then recipes
                // that are not fixed take part.
                if (dimensionData is { Formulas.Count: > 0 })
                {
                    participatingMainFormulas = dimensionData.Formulas.Values.Where(x => x.IsRecipe && !x.IsFixed);
                }
                else if (snapshotsForDimensionBySiteId.ContainsKey(-1))
                {
                    // Each typed id of the materials tab is read as a formula id, looked up in the
                    // shared state and wrapped in a paging FormulaData.
                    participatingMainFormulas = snapshotsForDimensionBySiteId[-1].TypedIdsOfMaterialsForMaterialsTabs!
                        .Select(x => new FormulaData(sharedState.GetFormulaById(x.Id), isForPaging: true, null));
                }
                else
                {
                    participatingMainFormulas = snapshotsForDimensionBySiteId.Values.SelectMany(x => x.TypedIdsOfMaterialsForMaterialsTabs!)
                        .Distinct()
                        .Select(x => new FormulaData(sharedState.GetFormulaById(x.Id), isForPaging: true, null));
                }
            }
            else
            {
                snapshotForDimensionAndSite.PropertyNamesForInfoOnTop = snapshotsForDimensionAndSiteBySiteId.PropertyNamesForInfoOnTop!;
                snapshotForDimensionAndSite.TypedIdsOfMaterialsForMaterialsTabs = snapshotsForDimensionAndSiteBySiteId.MaterialsForMaterialsTabs!;
                snapshotForDimensionAndSite.TypedIdsOfMaterialsForConsolidatedTab = snapshotsForDimensionAndSiteBySiteId.MaterialsForConsolidatedTab!;

                if (dimensionData is { Formulas.Count: > 0 })
                {
                    // Same filter as for site -1, narrowed to formulas of this site.
                    participatingMainFormulas = dimensionData.Formulas.Values.Where(x => x.IsRecipe && !x.IsFixed && x.SiteId == siteId);
                }
                else
                {
                    participatingMainFormulas = snapshotsForDimensionBySiteId[siteId].TypedIdsOfMaterialsForMaterialsTabs!
                        .Select(x => new FormulaData(sharedState.GetFormulaById(x.Id), isForPaging: true, null));
                }
            }

            foreach (var mainFormula in participatingMainFormulas)
            {
                // With loaded results, the selection values for the formula's animal type are
                // copied into new objects keyed by nutrient id; ToDictionary throws if two of them
                // share a nutrient id. Otherwise the dictionary starts empty and is filled from
                // the formula's own constraints.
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

                // Derives the selection from the constraints: each constrained nutrient gets one
                // entry, and each constraint type sets its own flag. For example, nutrient 5 with
                // an Absolute and an OnDM constraint ends with one entry where Absolute and
                // OnDryMatter are true.
                if (!usesLoadedResults)
                {
                    foreach (var nutrientConstraint in mainFormula.Analysis.NutrientConstraints)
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
                            // Entries added here carry Sequence int.MaxValue, so the ordering step
                            // puts them after every loaded selection value.
                            nutrientSelectionValuesByNutrientId.Add(nutrientConstraint.NutrientId, nutrientValue);
                        }

                        // Constraint types are matched by name; a name that matches none of the
                        // four types sets no flag.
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

                // The set covers every constraint type used anywhere in the formula, not per
                // nutrient. If nutrient 5 has only an Absolute constraint and nutrient 7 only an
                // OnProduct one, both types pass the check for both nutrients.
                var nutrientConstraintsHash = mainFormula.Analysis.NutrientConstraints.Select(x => x.ConstraintTypeName).ToHashSet();

                var snapshotAnalysisDataList = new List<SnapshotAnalysisNodeData>();
                foreach (var nutrientValueSelection in nutrientSelectionValuesByNutrientId.Values)
                {
                    // Selected nutrients missing from the formula's analysis add no rows.
                    var n = mainFormula.Analysis.GetByNutrientId(nutrientValueSelection.NutrientId);
                    if (n == null) continue;

                    // Nutrients whose supply comes from an equation show their supply display
                    // values; the others show the plain display values. Either way a value type is
                    // added only when it is selected, used by a constraint of the formula and has
                    // a value.
                    if (n.SupplyFromEquation != null && n.SupplyFromEquation == true)
                    {
                        if (nutrientValueSelection.Absolute && nutrientConstraintsHash.Contains(BestmixFormulaNutrientValueType.Absolute.Name) && n.DisplaySupplyValueAbsolute?.Value != null)
                        {
                            // Absolute values use the absolute decimal count; the on-product,
                            // dry-matter and reference values use the weight-base decimal count.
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

                // Sorts by the selection's Sequence. OrderBy is stable, so the rows of one
                // nutrient keep the order Absolute, OnProduct, OnDM, OnRef, and nutrients sharing
                // int.MaxValue keep their insertion order at the end.
                snapshotAnalysisDataList = snapshotAnalysisDataList.OrderBy(x => nutrientSelectionValuesByNutrientId[x.NutrientId].Sequence).ToList();

                var recipeSnapshotData = new MultiblendRecipeSnapshotData
                {
                    Recipe = mainFormula.RecipeConstraints,
                    Cost = mainFormula.Cost,
                    AnalysisData = snapshotAnalysisDataList,
                    FormulaTypedId = mainFormula.Model.TypedId,
                };

                // SiteId is only set for formulas that have a site; otherwise the record keeps its
                // default.
                if (mainFormula.SiteId != null)
                {
                    recipeSnapshotData.SiteId = (int) mainFormula.SiteId;
                }

                // The name of the recipe behind the current decision is filled only when the list
                // formula has one, and its site name only when the formula also has a site.
                int? sourceRecipeId = mainFormula.Model.ListFormula.RecipeIdOfCurrentDecision;
                if (sourceRecipeId != null)
                {
                    recipeSnapshotData.RecipeNameOfCurrentDecision = ((ListRecipe)BusinessServices.DomainObjectFactory.Create(nameof(ListRecipe), sourceRecipeId))?.ToDisplayValue();
                    if (mainFormula.SiteId != null)
                    {
                        recipeSnapshotData.SiteNameOfCurrentDecision = ((ListSite)BusinessServices.DomainObjectFactory.Create(nameof(ListSite), mainFormula.SiteId))?.ToDisplayValue();
                    }
                }

                snapshotForDimensionAndSite.MainFormulaData.Add(recipeSnapshotData);

                // Information on top is computed only when the site maps to a site of the
                // dimension data, and each call is awaited before the next formula.
                if (mappedSiteId != null)
                {
                    calculateInfoOnTopArg.FormulaId = mainFormula.Id;
                    calculateInfoOnTopArg.RecipeId = mainFormula.RecipeId;
                    calculateInfoOnTopArg.SiteId = siteId;
                    var calculateInfoOnTopTaskResult = extraInfoOnTopHelper!.CalculateInfoOnTop(calculateInfoOnTopArg);
                    var extraParToBeShown = await calculateInfoOnTopTaskResult;

                    if (extraParToBeShown!.ExtraGeneralInformationTypedValues != null)
                    {
                        foreach (var extraInformation in extraParToBeShown.ExtraGeneralInformationTypedValues)
                        {
                            // Each extra general information value is stored under its
                            // information-on-top property name, as the display text of the typed
                            // value.
                            infoOnTopData.ExtraGeneralInformation.Add(extraInformation.InformationOnTopProperty.Name, extraInformation.ToDisplayValue()?.DisplayValue);
                        }
                    }
                }

                // The same per-site infoOnTopData object is appended once per main formula, so
                // InfoOnTop has as many entries as MainFormulaData.
                snapshotForDimensionAndSite.InfoOnTop.Add(infoOnTopData);
            }

            // Builds one material row for each typed id on the materials tabs, using the dimension
            // and price list fetched before the site loop.
            foreach (var materialTypedId in snapshotForDimensionAndSite.TypedIdsOfMaterialsForMaterialsTabs)
            {
                var material = (ListMaterial)BusinessServices.DomainObjectFactory.Create(materialTypedId)!;

                var snapshotMaterialData = materialsHelper.CreateMaterialSnapshotData(listDimension!, listIngredientPricelist!, material);

                snapshotForDimensionAndSite.MaterialsForMaterialsTabs.Add(snapshotMaterialData);
            }

            // Same as for the materials tabs, but the material is created from the type and id of
            // the typed id separately.
            foreach (var materialTypedId in snapshotForDimensionAndSite.TypedIdsOfMaterialsForConsolidatedTab)
            {
                var material = (ListMaterial)BusinessServices.DomainObjectFactory.Create(materialTypedId.Type, materialTypedId.Id)!;

                var snapshotMaterialData = materialsHelper.CreateMaterialSnapshotData(listDimension!, listIngredientPricelist!, material);

                snapshotForDimensionAndSite.MaterialsForConsolidatedTab.Add(snapshotMaterialData);
            }

            // The last snapshot entry is taken as the current dimension's entry; with an empty
            // Snapshots list the index is -1 and the indexer throws.
            var dimensionIndex = sharedState.Snapshots.Snapshots.Count - 1;
            sharedState.Snapshots.Snapshots[dimensionIndex].SnapshotDataForDimensionAndSite.Add(snapshotForDimensionAndSite);
        }

        if (!Entity.IsMultiDimension)
        { // u slucaju single dimension refreshujemo i opterecenje materialnih constraint getter-a
            // Runs once after every site has been handled, and only for a recipe that is not
            // multi-dimensional.
            sharedState.Dimensions.CalculateMaterialConstraintVisualValuesAndRankings(Entity, dimensionId);
        }
    }
}
