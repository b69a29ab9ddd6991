/*
 * Prepares a recipe's formulas for a multiblend optimization run. It pairs the dimension's
 * formulas with their forecasts and applies the minimum-forecast rule, which can zero forecasts
 * and clear optimization types. It sorts formulas into fixed-or-production, singleblend and
 * multiblend groups and builds declaration constraint sets from a main formula's labeling
 * settings. It also expands a formula list through the formulas it includes as materials, gathers
 * their material data and resets per-run formula state. The methods share `_recipeMultiblend`,
 * `_sharedState` and `_businessServices`, and several of them change the passed formula objects in
 * place.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Solver;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class MultiblendOptimizer
{
    /// <summary>
    /// Returns one wrapper per project formula, optionally restricted to one dimension, each
    /// carrying its matching forecast entry or null; the minimum-forecast rule is then applied to
    /// those wrappers.
    /// </summary>
    private List<ProjectFormulasWithForecast> GetProjectFormulas(int? mappedDimensionId, RecipeMultiblendDimensionData dimensionData)
    {
        // A missing forecast list becomes an empty collection, so the left join below leaves every
        // wrapper's `ForecastValue` null instead of failing.
        ForecastValueCollection forecastValues = (dimensionData.ForecastList != null ? dimensionData.ForecastList.ForecastValues : new ForecastValueCollection());
        // Group join plus `DefaultIfEmpty` is a left join: a formula with no forecast still yields
        // one wrapper, while two forecast entries with the same id yield two wrappers. The second
        // constructor argument is 1.0 only for a batch project that has no forecast list at all.
        List<ProjectFormulasWithForecast> projectFormulas = (from formulaProjectFormula in _recipeMultiblend.Formulas
                    where !mappedDimensionId.HasValue || formulaProjectFormula.DimensionId == mappedDimensionId.Value
                    join forecastValue in forecastValues on formulaProjectFormula.FormulaTypedId equals forecastValue.FormulaTypedId into leftJoined
                    from forecastValue in leftJoined.DefaultIfEmpty()
                    select new ProjectFormulasWithForecast(formulaProjectFormula, (_recipeMultiblend.IsBatchProject && dimensionData.ForecastList == null) ? 1.0 : 0.0)
                    {
                        ForecastValue = forecastValue
                    }).ToList();

        // The whole minimum-forecast rule runs only when an action name is set; a null
        // `MinimumForecast` then counts as 0 for the comparisons.
        if(_recipeMultiblend.MinimumForecastActionName != null)
        {
            double minimumForecast = _recipeMultiblend.MinimumForecast ?? 0;

            // With a minimum of 10, a forecast of 4 lands here and is zeroed at the end, while 12
            // and null forecasts do not.
            List<ProjectFormulasWithForecast> setForecastTo0Wrappers = projectFormulas
                .Where(x => x.ForecastValue?.Value != null && x.ForecastValue.Value < minimumForecast)
                .ToList();

            // Collects the user-set formula ids that have no wrapper with a forecast at or above
            // the minimum and an optimization type other than Production, Singleblend or null. A
            // user-set formula whose forecast is null therefore always qualifies, because the
            // inner filter needs a value.
            HashSet<NorrorelTypedId> formulasUserSetOptimizationTypeHash = _recipeMultiblend.UserSetOptimizationTypes
                .Where(x => !projectFormulas
                    .Where(p => 
                        p.ForecastValue?.Value != null
                        && p.ForecastValue.Value >= minimumForecast
                        && p.FormulaProjectFormula.OptimizationTypeName != BestmixMultiblendOptimizationType.Production.Name
                        && p.FormulaProjectFormula.OptimizationTypeName != BestmixMultiblendOptimizationType.Singleblend.Name
                        && p.FormulaProjectFormula.OptimizationTypeName != null
                     )
                    .Any(p => p.FormulaTypedId == x.FormulaTypedId))
                .Select(x => x.FormulaTypedId)
                .ToHashSet();
            
            // Only with an explicit minimum: a formula with no forecast loses its optimization
            // type unless the user set it, and a null type later sorts it into the multiblend
            // group.
            if (_recipeMultiblend.MinimumForecast != null)
            {
                // This writes to the `FormulaProjectFormula` objects held by
                // `_recipeMultiblend.Formulas`, so the cleared type outlives the returned list.
                projectFormulas.Except(setForecastTo0Wrappers).ToList().Where(x => x.ForecastValue?.Value == null && !formulasUserSetOptimizationTypeHash.Contains(x.FormulaTypedId)).ToList().ForEach(x => x.FormulaProjectFormula.OptimizationTypeName = null);
            }

            // Zeroing happens after the two selections above, and it changes the forecast entries
            // of the dimension's forecast list itself.
            setForecastTo0Wrappers.ForEach(x =>
            {
                x.ForecastValue.Value = 0;
            });
        }

        return projectFormulas;
    }
    
    /// <summary>
    /// Builds one declaration constraint set per ingredient-detail row that is flagged for
    /// optimization. The result is empty when the main formula has no such settings.
    /// </summary>
    private List<DeclarationConstraintSet> GetDeclarationConstraints(RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        FormulaData mainFormula, ref Dictionary<int, IngredientDeclarationCollection>? ingredientDeclarations)
    {
        List<DeclarationConstraintSet> declarationConstraintSets = [];
        List<ListIngredientsSettingValue> listIngredientsSettingValues = mainFormula.ListIngredientsSettingValuesForOptimization();
        if (listIngredientsSettingValues != null && listIngredientsSettingValues.Any())
        {
            // Flattens each setting value with each row of its `Collection`, keeping the owning
            // setting next to the row and dropping rows without `UseForOptimization`.
            foreach ((ListIngredientsSettingValue ListIngredientsSettingValue,
                LabelingComponentSettingsIngredientDetailsValue LabelingComponentSettingsIngredientDetailsValue)
                     t in listIngredientsSettingValues
                         .SelectMany(x => x.Collection, 
                             (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue) => 
                                 (ListIngredientsSettingValue, LabelingComponentSettingsIngredientDetailsValue))
                         .Where(x => x.LabelingComponentSettingsIngredientDetailsValue.Settings.UseForOptimization))
            {
                // The declaration store is built only once a qualifying row exists and only if the
                // caller passed null, so a dictionary from an earlier call is reused and a new one
                // reaches the caller through `ref`.
                if(ingredientDeclarations == null)
                {
                    //create a store for ingredient declarations.
                    ingredientDeclarations = globalFormulaRelatedData.MultiblendFormulaCache.IngredientsById.Values.ToDictionary(x => x.Id, x => x.Declaration);
                }
                
                LabelingComponentSettingsIngredientDetailsValue labelingComponentSettingsIngredientDetails = t.LabelingComponentSettingsIngredientDetailsValue;
                ListIngredientsSettingValue listIngredientForOptimization= t.ListIngredientsSettingValue;
                int declarationSetId = listIngredientForOptimization.DeclarationSetId;
                // The declaration set and layout component lookups use indexers, so an id missing
                // from those dictionaries throws `KeyNotFoundException`.
                DeclarationSet declarationSet = globalFormulaRelatedData.DeclarationSetsById[declarationSetId];
                
                LayoutComponent layoutComponent = globalFormulaRelatedData.LayoutComponentsById[labelingComponentSettingsIngredientDetails.LayoutComponentId];
                List<LabelingListOfIngredientDetailRow> labelingListOfIngredientDetailRows = [];
                // Fills the empty row list in place; the ingredient and category lookups for the
                // declaration set come from `_sharedState` rather than the parameter.
                DeclarationRowsBuilder.HydrateDeclarationRows(
                    mainFormula, 
                    labelingListOfIngredientDetailRows,
                    declarationSet,
                    listIngredientForOptimization.AlternativeSetId,
                    false,
                    labelingComponentSettingsIngredientDetails.Settings.LabelingDeclareAsName,
                    labelingComponentSettingsIngredientDetails.Settings.SplitCategory,
                    layoutComponent.LayoutSettingsComposition.QuidRule,
                    _sharedState.GlobalFormulaRelatedData.DeclarationIngredientsByIdByDeclarationSetId[declarationSetId],
                    _sharedState.GlobalFormulaRelatedData.DeclarationCategoriesByIdByDeclarationSetId[declarationSetId],
                    _sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache.IngredientsById,
                    true);

                List<DeclarationConstraint> declarationRows = DeclarationRowsBuilder.CreateDeclarationConstraints(labelingComponentSettingsIngredientDetails, labelingListOfIngredientDetailRows);
                // The layout's QUID rule and the row's extra constraints travel with the generated
                // constraints in the same set.
                declarationConstraintSets.Add(new DeclarationConstraintSet(layoutComponent.LayoutSettingsComposition.QuidRule, declarationRows, labelingComponentSettingsIngredientDetails.Details.ExtraConstraints));
            }
        }

        return declarationConstraintSets;
    }

    /// <summary>
    /// Resets state left on formulas by an optimization: included sub-formulas, declaration
    /// constraint sets and the optimizing flag.
    /// </summary>
    private static void CleanupFormulaData(List<MultiblendFormula> mainFormulas)
    {
        foreach (MultiblendFormula multiblendFormula in mainFormulas)
        {
            FormulaData formulaData = multiblendFormula.FormulaData;
            formulaData.IncludedSubFormulas.Clear();
            formulaData.DeclarationConstraintSets = null;
            formulaData.Optimizing = false;
        }
    }

    /// <summary>
    /// Optimizable means not Production, not fixed and not manual; `GetFixedOrManualFormulas`
    /// selects exactly the complement of this set.
    /// </summary>
    private static List<MultiblendFormula> GetOptimizableFormulas(List<MultiblendFormula> formulas)
    {
        return formulas.Where(x => 
            x.FormulaProjectFormula.OptimizationTypeName != BestmixMultiblendOptimizationType.Production.Name 
            && !x.FormulaData.IsFixed
            && !x.FormulaData.IsManual).ToList();
    }

    private static List<MultiblendFormula> GetSingleblendFormulas(List<MultiblendFormula> optimizeFormulas)
    {
        // Applied to the optimizable list, so fixed, manual and production formulas never appear
        // here.
        return optimizeFormulas.Where(x => x.FormulaProjectFormula.OptimizationTypeName == BestmixMultiblendOptimizationType.Singleblend.Name).ToList();
    }

    private static List<MultiblendFormula> GetFixedOrManualFormulas(List<MultiblendFormula> formulas)
    {
        return formulas.Where(x => x.FormulaProjectFormula.OptimizationTypeName == BestmixMultiblendOptimizationType.Production.Name || x.FormulaData.IsFixed || x.FormulaData.IsManual).ToList();
    }

    /// <summary>
    /// A null optimization type counts as multiblend; an optimizable formula with any other type
    /// name is in neither this list nor the singleblend list.
    /// </summary>
    private static List<MultiblendFormula> GetMultiblendFormulas(List<MultiblendFormula> optimizeFormulas)
    {
        return optimizeFormulas.Where(x => x.FormulaProjectFormula.OptimizationTypeName == null || x.FormulaProjectFormula.OptimizationTypeName == BestmixMultiblendOptimizationType.Multiblend.Name).ToList();
    }

    private async Task InitializeFormulasForOptimization(
        RecipeMultiblend recipeMultiblend,
        List<MultiblendFormula> mainFormulas,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData)
    {
        // Hands the formulas' data objects to the helper, which prepares their recipe models for
        // optimization.
        FormulaDataHelper formulaDataHelper = new FormulaDataHelper(_businessServices, null);
        List<FormulaData> formulas = mainFormulas.Select(x => x.FormulaData).ToList();
        await formulaDataHelper.InitializeRecipeModelsForOptimization(
            recipeMultiblend,
            formulas,
            formulasByTypedId, globalFormulaRelatedData,
            dimensionFormulaRelatedData);
    }

    /// <summary>
    /// Expands the formula list to every formula reachable through include material constraints,
    /// then processes each one, either in parallel or in sequence.
    /// </summary>
    private void DetermineMaterialsAndAnalysis(bool inParallel, List<MultiblendFormula> formulas,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
        Dictionary<int, INutrient> nutrientsById)
    {
        HashSet<(int, NorrorelTypedId)> usedMaterials = [];
        
        //Now add all the materials needed as constraints by the included formulas.
        FormulaDataHelper formulaDataHelper = new FormulaDataHelper(_businessServices, null);

        IEnumerable<FormulaData>? allFormulas = formulas.Select(x=>x.FormulaData);
        HashSet<NorrorelTypedId> formulasHash = formulas.Select(x => x.FormulaProjectFormula.FormulaTypedId).ToHashSet();
        IEnumerable<FormulaData> loopFormulaDatas = formulas.Select(x => x.FormulaData);
        IEnumerable<NorrorelTypedId> materialCollection;
        // Each pass collects the included material ids not yet seen. For example, if A includes B
        // and B includes C, the first pass yields {B}, the second {C} and the third nothing, which
        // ends the loop. Because seen ids are tracked, include cycles cannot repeat forever.
        while ((materialCollection = loopFormulaDatas.SelectMany(x => x.MaterialConstraints.Where(y => y.IsInclude)).Select(x => x.MaterialTypedId).Where(x => !formulasHash.Contains(x)).ToHashSet()).Any())
        {
            // Every newly included material id must be a key of `formulasByTypedId`, or the
            // indexer throws.
            loopFormulaDatas = materialCollection.Select(x => formulasByTypedId[x]);
            allFormulas = allFormulas.Concat(loopFormulaDatas);
            formulasHash.AddRange(materialCollection);
        }
        
        // Materializes the chained `Concat`s once, so the loop body below does not enumerate the
        // lazy chain again.
        allFormulas = allFormulas.ToList();

        if (inParallel)
        {
            // All threads share one helper instance and the same `usedMaterials` set; the set is
            // guarded by the lock in the overload.
            Parallel.ForEach(allFormulas, new ParallelOptions(), (FormulaData formula) =>
            {
                DetermineMaterialsAndAnalysis(formulaDataHelper, 
                    _sharedState.GlobalFormulaRelatedData,
                    dimensionFormulaRelatedData,
                    formulasByTypedId,
                    nutrientsById,
                    formula, 
                    usedMaterials);
            });
        }
        else
        {
            foreach(FormulaData formula in allFormulas)
            {
                DetermineMaterialsAndAnalysis(formulaDataHelper,
                    _sharedState.GlobalFormulaRelatedData,
                    dimensionFormulaRelatedData,
                    formulasByTypedId,
                    nutrientsById,
                    formula,
                    usedMaterials);
            }
        }
    }

    /// <summary>
    /// Records each material of a formula in the shared set and, for main formulas only, derives
    /// the ingredient analysis that the constraints need.
    /// </summary>
    private void DetermineMaterialsAndAnalysis(FormulaDataHelper formulaDataHelper, 
        RecipeMultiblendFormulaRelatedData globalFormulaRelatedData,
        RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
        IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId, 
        Dictionary<int, INutrient> nutrientsById,
        FormulaData formula,
        HashSet<(int, NorrorelTypedId)> usedMaterials)
    {
        // `HashSet` is not thread-safe, so adding to it from concurrent `Parallel.ForEach`
        // iterations needs this lock.
        lock (usedMaterials)
        {
            //Add Non-used material to the constraints. (This would be a remainder of a previous run)
            usedMaterials.AddRange(formula.MaterialConstraints.Select(x=>(-1, x.MaterialTypedId)));
        
            //Only the main formula may include/exclude materials. No materials? everything included.
            int siteId = formula.SiteId;
            // Each material is recorded twice, once under site -1 and once under the formula's own
            // site.
            usedMaterials.AddRange(formula.MaterialConstraints.Select(x=>(siteId, x.MaterialTypedId)));
        }

        //Set the analysis required to run the calculation. Only for main formula.
        //Only needs to be calculated once for all formulas
        if (formula.IsMainFormula)
        {
            // Runs only for main formulas, so formulas reached through inclusion contribute
            // materials here but no analysis.
            formulaDataHelper.GetIngredientAnalysisFromConstraints(_recipeMultiblend, formula, globalFormulaRelatedData, dimensionFormulaRelatedData, formulasByTypedId, nutrientsById, false);
        }
    }
}
