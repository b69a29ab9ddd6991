using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Multiblend.Nodes;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend
{
    public partial class RecipeMultiblendDataHelper
    {
        #region Visual amounts calculation
        #region CalculateVisualMaterialConsumption

        /// <summary>
        /// Calculate the correct visual functional material consumption.
        /// Note: method CalculateMaterialConsumption(from ...), which adjusts all kind of functional
        /// material consumption, is not applicable for visual functional consumption calculation.
        /// Because CalculateMaterialConsumption differ between absolute or percentual amounts. In 
        /// addition, the calculation is based on the material out of the formula (which is different
        /// to the factors used in this calculation).
        /// Example: Article 100kg made by recipe R1. Factor DIM1 is set to 70% and set to 90%.
        /// CalculateMaterialConsumption AND CalculateVisualMaterialConsumption would use 70%.
        /// HERE, the calculation is not based on the material out of the formula. The calculation is
        /// only based on the NODES AMOUNTS (which are included in factor) of formula R1.
        /// By using absolute or percentual amount view: factor DIM2 is set to variable (TRUE = 
        /// relevant for percentual view, FALSE = relevant for absolute view)
        /// </summary>
        /// <returns>Visual functional material consumption</returns>
        public static double? CalculateVisualMaterialConsumption(
            CompositionValue compositionValue,                
            double? factorVisualAmountAbsoluteMain,                                                     
            bool isPercentual,                                                                                     
            double? visualForecast,                                                                                                       
            double evaporationFactorMain,                                                                                                           
            double evaporationFactor)
        {
            double? visualFunctionalMaterialConsumption = null;
            // A null composition value gives a null consumption, not an exception.
            if (compositionValue != null)
            {
                double? amountInDim1 = null;                
                if (!isPercentual)
                {                    
                    // The percentage is turned into a fraction, e.g. 25 becomes 0.25. If any
                    // nullable operand in this chain is null, the result stays null.
                    double? amountFactor = compositionValue.VisualAmountPercentageFE / 100;
                    // The main evaporation factor is used only when the global switch for absolute
                    // formulas is on. Otherwise a neutral 1 is used, so the main factor has no
                    // effect.
                    double evaporationFactorToApply = EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? evaporationFactorMain : 1;
                    double? amounDim1ToApply = amountFactor * evaporationFactorToApply;
                    double evaporationFactorDim2 = evaporationFactor;
                    // In this overload the node's own evaporation factor is always applied on top.
                    // Example: 25 %, switch on with main 0.9, factor 0.95 and forecast 1000 give
                    // 0.25 * 0.9 * 0.95 * 1000 = 213.75.
                    amountInDim1 = amounDim1ToApply * evaporationFactorDim2;
                }
                else
                {   
                    // The absolute amount is scaled by the main factor and by this node's
                    // evaporation factor. Example: 2 * 0.5 * 0.95 = 0.95 per forecast unit.
                    amountInDim1 = compositionValue.VisualAmountAbsoluteFE * factorVisualAmountAbsoluteMain * evaporationFactor;                   
                }

                double? amountVisualForecast = visualForecast;

                // This is lifted nullable multiplication. A null forecast or a null amount gives
                // null, not zero.
                visualFunctionalMaterialConsumption = amountInDim1 * amountVisualForecast;
            }

            return visualFunctionalMaterialConsumption;
        }

        /// <summary>
        /// Calculate the correct visual functional material consumption.
        /// Note: method CalculateMaterialConsumption(from ...), which adjusts all kind of functional
        /// material consumption, is not applicable for visual functional consumption calculation.
        /// Because CalculateMaterialConsumption differ between absolute or percentual amounts. In 
        /// addition, the calculation is based on the material out of the formula (which is different
        /// to the factors used in this calculation).
        /// Example: Article 100kg made by recipe R1. Factor DIM1 is set to 70% and set to 90%.
        /// CalculateMaterialConsumption AND CalculateVisualMaterialConsumption would use 70%.
        /// HERE, the calculation is not based on the material out of the formula. The calculation is
        /// only based on the NODES AMOUNTS (which are included in factor) of formula R1.
        /// By using absolute or percentual amount view: factor DIM2 is set to variable (TRUE = 
        /// relevant for percentual view, FALSE = relevant for absolute view)
        /// </summary>
        /// <returns>Visual functional material consumption</returns>
        public static double? CalculateVisualMaterialConsumption(
            VisualAmountsMainNodeData visualAmountsMain,                
            double? factorVisualAmountAbsoluteMain,                                                     
            bool isPercentual,                                                                                     
            double? visualForecast,                                                                                                       
            double evaporationFactorMain,                                                                                                           
            double evaporationFactor)
        {
            double? amountInDim1 = null;
            if (!isPercentual)
            {                
                // visualAmountsMain is dereferenced without a null check, so callers must pass an
                // instance.
                double? amountFactor = visualAmountsMain.VisualAmountPercentageMain / 100;
                double evaporationFactorToApply = EvaporationFactorHelper.AbsoluteFormulasConsumptionApplyEvaporation ? evaporationFactorMain : 1;
                double? amounDim1ToApply = amountFactor * evaporationFactorToApply;
                // Unlike the composition-value overload, this branch does not multiply by
                // evaporationFactor. Example: 25 %, switch on with 0.9, forecast 1000 give 225.
                amountInDim1 = amounDim1ToApply;
            }
            else
            {                                
                // The percentual branch reads the absolute main amount and applies both the main
                // factor and evaporationFactor.
                amountInDim1 = visualAmountsMain.VisualAmountAbsoluteMain * factorVisualAmountAbsoluteMain * evaporationFactor;                             
            }

            double? amountVisualForecast = visualForecast;

            double? visualFunctionalMaterialConsumption = amountInDim1 * amountVisualForecast;

            return visualFunctionalMaterialConsumption;
        }
        #endregion CalculateVisualMaterialConsumption
        #endregion

        #region Validate multiple occurrences of recipes
        /// <summary>
        /// Validates that the same optimizable formula, e.g. free free recipe, is not used multiple times. In such a case there would be no possibility to optimize this formula within an optimization.
        /// Also included formulas needs to be validated, e.g. included main recipes not allowed. And included formulas only occures multiple times, e.g. included free recipes, when this 
        /// are within different main recipes or different optimization type(gold varianz)
        /// </summary>
        /// <param name="mainRecipes">Selected main recipes to optimize</param>
        /// <param name="hasFeatureMultiblendGold">true, has required feature multiblend gold</param>
        /// <param name="hasFeatureIntegerOptimization">true, has required feature integer optimization</param>
        /// <param name="isBatchOptimization">true, when batch optimization is given, otherwise false and hasFeatureMultiblendGold = false</param>
        /// <param name="dimensionFormulaRelatedData">needed data for validation</param>
        /// <param name="errorMsgMainRecipeUsedAsInclude">Error message token in case that a main recipe is used as include</param>
        /// <param name="errorMsgSameRecipeUsedMultipleTimes">Error message token in case that included recipes are optimizable and will be used multiple times. Therefore this included recipe can only occur within one specific main recipe</param>
        /// <param name="formulaMessageRows">Resulting out parameter. List of messages, if validation produce confliction data</param>
        /// <returns>true, if data are valid, otherwise false</returns>
        public static bool ValidateMultipleOccurrencesOfRecipes(
            IEnumerable<FormulaData> mainRecipes,
            bool hasFeatureMultiblendGold,
            bool hasFeatureIntegerOptimization,
            bool isBatchOptimization,
            bool isMultiDimension,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            NorrorelTranslateToken errorMsgMainRecipeUsedAsInclude,
            NorrorelTranslateToken errorMsgSameRecipeUsedMultipleTimes,
            out List<FormulaMessageRow> formulaMessageRows)
        {
            var isValid = true;

            formulaMessageRows = [];

            // When no included recipes exist, no rule can fail, so the result is true with an
            // empty list.
            if (dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.Any())
            {
                // Note: Main recipes can have main recipes as include. This is not allowed and is a invalid configuration
                var mainRecipeIdsUsedAsIncludes = mainRecipes.Where(x => x.Model.IsMainRecipe)
                    .Select(x => x.Model.Id).Intersect(dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.Keys)
                    .ToHashSet();

                if (mainRecipeIdsUsedAsIncludes.Any())
                {
                    formulaMessageRows.AddRange(mainRecipeIdsUsedAsIncludes.Select(recipeId => new FormulaMessageRow(NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId), new TokenWithParameters(errorMsgMainRecipeUsedAsInclude))));
                    isValid = false;
                }

                // Validate optimizable includes, e.g. validate free recipes, because this are optimizations and the same recipe is not allowed to use multiple times with a optimization
                if (isBatchOptimization)
                {
                    // With integer optimization only, repeats across different main recipes count
                    // as conflicts. Without it, repeats inside a single main recipe count as well.
                    var mainRecipeIdsForOptimizableIncludedRecipeTypedIdWithMultipleOccurrence = hasFeatureIntegerOptimization ?
                        GetOptimizableRecipeTypedIdsThatHaveOccurrencesOverMultipleMainRecipes(dimensionFormulaRelatedData) :
                        GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(dimensionFormulaRelatedData);

                    if (mainRecipeIdsForOptimizableIncludedRecipeTypedIdWithMultipleOccurrence.Any())
                    {
                        // Recipes already reported as main-used-as-include are skipped here, so
                        // each recipe gets one message per rule. The typed id's Id is compared
                        // against plain int recipe ids.
                        formulaMessageRows.AddRange(mainRecipeIdsForOptimizableIncludedRecipeTypedIdWithMultipleOccurrence
                            .Where(typedId => !mainRecipeIdsUsedAsIncludes.Contains(typedId.Id))
                            .Select(typedId => new FormulaMessageRow(typedId, new TokenWithParameters(errorMsgSameRecipeUsedMultipleTimes))));
                        isValid = false;
                    }
                }
                else
                {
                    // These validations are the same for non-multiblend and non-batch (singleblend) projects. 
                    // In non-batch (=single) optimizations, there must be a warning for every combination of (main recipe, included recipe), 
                    // where the included recipe appears more than once in the main recipe.
                    if (!hasFeatureMultiblendGold || isMultiDimension)
                    {
                        var mainRecipeIdsForOptimizableIncludedRecipeTypedIdWithMultipleOccurrence = GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(dimensionFormulaRelatedData);

                        if (mainRecipeIdsForOptimizableIncludedRecipeTypedIdWithMultipleOccurrence.Any())
                        {
                            formulaMessageRows.AddRange(mainRecipeIdsForOptimizableIncludedRecipeTypedIdWithMultipleOccurrence
                                .Where(typedId => !mainRecipeIdsUsedAsIncludes.Contains(typedId.Id))
                                .Select(typedId => new FormulaMessageRow(typedId, new TokenWithParameters(errorMsgSameRecipeUsedMultipleTimes))));
                            isValid = false;
                        }
                    }
                }
            }

            return isValid;
        }

        /// <summary>
        /// Get typedIds of all included recipes which are marked as optimizatable, and exists multiple times, either within multiple main recipes, or multiple times within one of these main recipes      
        /// </summary>
        /// <param name="dimensionFormulaRelatedData">Material trees of all selected main recipes and the main recipe ids for given included recipe id. Both needed for validations</param>
        /// <param name="forOnlyMainRecipeIds">Optional filter. Single main optimization. The filter contains all hierarchy main recipe ids for selected single main recipe.</param>
        /// <returns>Typed ids of all included recipes with multiple occurrences which are also allowed to optimize</returns>
        public static HashSet<NorrorelTypedId> GetOptimizableRecipeTypedIdsThatHaveMultipleOccurrences(RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData, HashSet<int> forOnlyMainRecipeIds = null)
        {
            var result = new HashSet<NorrorelTypedId>();

            // Each key is the id of an optimizable included recipe (line 213 builds the included
            // typed id from it). The value holds the main recipes that use it.
            foreach (var mainRecipeId in dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.Keys)
            {
                var includedRecipeTypedIdOptimizable = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId);
                var mainRecipeIdsForIncludedRecipeOptimizable = dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId[mainRecipeId];

                var filteredMainRecipeIdsForIncludedRecipeOptimizable = AddIfIncludeIsUsedByMoreThanOneMainRecipe(
                    includedRecipeTypedIdOptimizable, result, mainRecipeIdsForIncludedRecipeOptimizable, forOnlyMainRecipeIds);

                // The within-one-main-recipe check runs only when exactly one main recipe remains
                // after filtering. With more than one, the recipe was already added. With zero,
                // nothing is checked.
                if (filteredMainRecipeIdsForIncludedRecipeOptimizable.Count == 1)
                {
                    AddIfIncludeIsUsedMoreThanOnceInSingleMainRecipe(
                        includedRecipeTypedIdOptimizable, result, filteredMainRecipeIdsForIncludedRecipeOptimizable.Single(), dimensionFormulaRelatedData);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the typed ids of all optimizable included recipes which occur in more than one main recipe
        /// (optionally only counting the main recipes of the given filter).
        /// </summary>
        public static HashSet<NorrorelTypedId> GetOptimizableRecipeTypedIdsThatHaveOccurrencesOverMultipleMainRecipes(
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            HashSet<int> forOnlyMainRecipeIds = null)
        {
            var result = new HashSet<NorrorelTypedId>();

            foreach (var mainRecipeId in dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId.Keys)
            {
                var includedRecipeTypedIdOptimizable = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId);
                var mainRecipeIdsForIncludedRecipeOptimizable = dimensionFormulaRelatedData.MainRecipeIdsForOptimizableIncludedRecipeId[mainRecipeId];

                AddIfIncludeIsUsedByMoreThanOneMainRecipe(
                    includedRecipeTypedIdOptimizable, result, mainRecipeIdsForIncludedRecipeOptimizable, forOnlyMainRecipeIds);
            }

            return result;
        }

        /// <summary>
        /// Adds included recipe if main recipe ids is bigger then one, or bigger then one within given hashset for conditional filter, either way used in different main recipes
        /// </summary>
        /// <param name="includedRecipeTypedId">Included recipe typed id</param>
        /// <param name="result">Resulting includes</param>
        /// <param name="mainRecipeIds">All main recipe ids, where the given include occurs</param>
        /// <returns>Given main recipe ids, filtered by the optional filter if it is set</returns>      
        private static HashSet<int> AddIfIncludeIsUsedByMoreThanOneMainRecipe(
            NorrorelTypedId includedRecipeTypedId,
            HashSet<NorrorelTypedId> result,
            HashSet<int> mainRecipeIds,
            HashSet<int> forOnlyMainRecipeIds)
        {
            // Without a filter the caller's own set is returned, not a copy.
            var filteredMainRecipeIds = mainRecipeIds;
            if (forOnlyMainRecipeIds != null)
            {
                // The filter restricts counting to the hierarchy of one chosen main recipe.
                // Example: used by {1,2,3} with filter {2} leaves one id, which is then checked
                // inside recipe 2.
                filteredMainRecipeIds = mainRecipeIds
                    .Where(forOnlyMainRecipeIds.Contains)
                    .ToHashSet();
            }

            // More than one main recipe means the same optimizable include would be optimized in
            // several places.
            if (filteredMainRecipeIds.Count > 1)
            {
                result.Add(includedRecipeTypedId);
            }

            return filteredMainRecipeIds;
        }

        /// <summary>
        /// Adds included recipe if included recipe occurs more than once in single given main recipe
        /// </summary>
        /// <param name="includedRecipeTypedId">Included recipe typed id</param>
        /// <param name="result">Resulting included recipes</param>
        /// <param name="mainRecipeId">Main recipe id</param>
        /// <param name="dimensionFormulaRelatedData">Material trees of given main recipe. Helper param for validation</param>
        private static void AddIfIncludeIsUsedMoreThanOnceInSingleMainRecipe(            
            NorrorelTypedId includedRecipeTypedId,
            HashSet<NorrorelTypedId> result,
            int mainRecipeId,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData)
        {
            var mainRecipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, mainRecipeId);
            // The material tree for the main recipe must exist in the dictionary. The count is the
            // number of nodes carrying this included recipe.
            var sameNodeCountForOptimizableIncludedRecipeInMainRecipe = dimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[mainRecipeTypedId].GetNodeIdsForTypedId(includedRecipeTypedId).Count;

            // Any count other than exactly one is added, so zero occurrences in the tree is also
            // reported.
            if (sameNodeCountForOptimizableIncludedRecipeInMainRecipe != 1)
            {
                result.Add(includedRecipeTypedId);
            }
        }

        /// <summary>
        /// Check if a main recipe contains any free material (except raw materials) that occur more than once between its sub-recipes.
        /// </summary>
        /// <param name="mainRecipeTypedId">main recipe typed id</param>
        /// <param name="dimensionData">the multiblend dimension data that contain the related free included data</param>
        public static bool MainRecipeHasMultipleOccurrencesOfSameFreeIncludedRecipe(
            NorrorelTypedId mainRecipeTypedId, RecipeMultiblendDimensionData dimensionData)
        {
            var materialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[mainRecipeTypedId];
            // The root is excluded, so the main recipe itself is never counted. Only recipe nodes
            // are grouped by typed id.
            var hasTypedIdWithMultipleOccurrencesAndFree = materialTree.TreeNodesWithoutRoot
                .Select(node => materialTree.GetTypedIdForNodeId(node.NodeId, false))
                .Where(typedId => typedId.IsRecipe())
                .Select(typedId => typedId)
                .GroupBy(node => node)
                .Any(group => group.Count() > 1 && dimensionData.Formulas.GetValueForKey(group.Key).IsFree);

            return hasTypedIdWithMultipleOccurrencesAndFree;
        }
        #endregion Validate multiple occurrences of recipes

        #region SingleBlend and MultiBlend model cannot be build, because formula configuration does not fit
        /// <summary>
        /// Validates that for every formula, there exists a single model which can be built. In non-batch (=single) projects, this check is always passing.
        /// </summary>
        public static bool ValidateSingleModelCanBeBuiltForEachRecipe(
            Dictionary<int, FormulaProjectFormula> projectFormulaByMainRecipeId,
            System.Collections.Concurrent.ConcurrentDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,
            bool hasFeatureMultiblendGold,
            bool isBatchProject,
            RecipeMultiblendDimensionFormulaRelatedData dimensionFormulaRelatedData,
            NorrorelTranslateToken errorMsgSBAndMB,
            NorrorelTranslateToken errorMsgMultipleSBs,
            out List<FormulaMessageRow> formulaMessageRows)
        {
            var hasNoErrors = true;
            formulaMessageRows = [];
            // Without the gold feature no optimization-type rule applies, and the method always
            // returns true.
            if (hasFeatureMultiblendGold)
            {
                if (dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.Any())
                {
                    // Main recipes whose project formula has no optimization type fall back to
                    // this default: singleblend for batch projects, multiblend otherwise.
                    var defaultOptimizationType = isBatchProject 
                        ? BestmixMultiblendOptimizationType.Singleblend.Name 
                        : BestmixMultiblendOptimizationType.Multiblend.Name;

                    foreach (var recipeId in dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId.Keys)
                    {
                        var recipeTypedId = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, recipeId);
                        var formula = formulasByTypedId.GetValueForKey(recipeTypedId);

                        // Fixed and manual includes are skipped entirely, so they never produce a
                        // message here.
                        if (!formula.IsFixed && //in these cases we don't check anything as they are valid per definition
                            !formula.IsManual)  //projecFormula is not available in this case, so we can't fetch this data
                        {
                            var nameByMainRecipe = dimensionFormulaRelatedData.MainRecipeIdsForIncludedRecipeId[recipeId]
                                .Where(id => projectFormulaByMainRecipeId.ContainsKey(id))
                                .Select(id => projectFormulaByMainRecipeId[id].OptimizationTypeName ?? defaultOptimizationType)
                                .GroupBy(name => name)
                                .ToList();
                            var singleblendSettingCount = nameByMainRecipe
                                .FirstOrDefault(x => x.Key == BestmixMultiblendOptimizationType.Singleblend.Name)?.Count() ?? 0;
                            var multiblendSettingCount = nameByMainRecipe
                                .FirstOrDefault(x => x.Key == BestmixMultiblendOptimizationType.Multiblend.Name)?.Count() ?? 0;

                            // Mixing singleblend and multiblend is reported first. The
                            // multiple-singleblend message is only used when no mix exists, so
                            // each recipe gets at most one message.
                            if (singleblendSettingCount > 0 && multiblendSettingCount > 0)
                            {
                                formulaMessageRows.Add(new FormulaMessageRow(recipeTypedId, new TokenWithParameters(errorMsgSBAndMB)));
                                hasNoErrors = false;
                            }
                            else if (singleblendSettingCount > 1)
                            {
                                formulaMessageRows.Add(new FormulaMessageRow(recipeTypedId, new TokenWithParameters(errorMsgMultipleSBs)));
                                hasNoErrors = false;
                            }
                        }
                    }
                }
            }

            return hasNoErrors;
        }

        /// <summary>
        /// Validates if the included absolute recipes are all fixed or manual in one line. Every other incl. abs recipe is invalid in a calculation without absolute analysis and that means is an invalid setup. 
        /// The method is always used in the context of a MB project. So the errorMsg should say this!
        /// </summary>        
        public static bool ValidateIncludedAbsoluteRecipes(
            IDictionary<NorrorelTypedId, FormulaData> formulasByTypedId,            
            NorrorelTranslateToken errorMsg,
            out List<FormulaMessageRow> formulaMessageRows)
        {
            var hasNoErrors = true;

            formulaMessageRows = [];
            var includedRecipesAbsolute = formulasByTypedId.Values
                .Where(formula => formula.IsRecipe && !formula.Model.IsMainRecipe);

            foreach (var includedRecipeAbsolute in includedRecipesAbsolute)
            {
                //abs. formulas are valid per definition
                if (!includedRecipeAbsolute.HasAbsoluteComposition || 
                    includedRecipeAbsolute.IsFixed || 
                    includedRecipeAbsolute.IsManual)
                    continue;

                var recipeAbs = NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, includedRecipeAbsolute.Id);
                formulaMessageRows.Add(new FormulaMessageRow(recipeAbs, new TokenWithParameters(errorMsg)));

                hasNoErrors = false;
            }

            return hasNoErrors;
        }
        #endregion

        #region Invalid main recipes, cannot build solution for optimization
        /// <summary>
        /// Checks if there is a main main recipe in an optimization which is manual and has fre recipes within this main recipe hierarchy.
        /// In this case a constrained optimization messes up the manual hierarchy. So we do not allow it!
        /// </summary>
        public static bool ValidateMainRecipesCompositionState(
            IEnumerable<FormulaData> mainRecipes, RecipeMultiblendDimensionData dimensionData,            
            NorrorelTranslateToken errorMsg,
            out List<FormulaMessageRow> formulaMessageRows)
        {
            // This query is deferred and is evaluated again by both the flag-setting pass and the
            // message projection, so HasAnyOptimizableSubRecipe runs twice per manual main recipe.
            var selectedMainRecipesManualAndHasFreeInHierarchy = mainRecipes.Where(mainRecipe =>
                mainRecipe.CompositionStateName == BestmixFormulaCompositionState.Manual.Name &&
                HasAnyOptimizableSubRecipe(mainRecipe.GetTypedId(), dimensionData));

            // The flag is set on the formula objects before the messages are built. Callers see
            // the flag even though the method returns false.
            selectedMainRecipesManualAndHasFreeInHierarchy.ForEach(mainRecipe => mainRecipe.IsNotOptimizableMainWithOptimizableIncludes = true);

            formulaMessageRows = selectedMainRecipesManualAndHasFreeInHierarchy
                .Select(mainRecipe => new FormulaMessageRow(mainRecipe.Model.TypedId, new TokenWithParameters(errorMsg)))
                .ToList();
            return formulaMessageRows.Count == 0;
        }

        /// <summary>
        /// Checks if there are any free recipes (excluding absolutes) in the hierarchy of the given main recipe
        /// </summary>
        public static bool HasAnyOptimizableSubRecipe(NorrorelTypedId mainRecipeTypedId, RecipeMultiblendDimensionData dimensionData)
        {
            // The tree must exist for the main recipe, and every recipe id in it must resolve to a
            // formula in dimensionData.
            var anyFree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId.GetValueForKey(mainRecipeTypedId)
                .GetMaterialTypedIds()
                .Where(x => x.IsRecipe())
                .Select(id => dimensionData.Formulas.GetValueForKey(id))
                .Any(r => r.CompositionStateIncName == BestmixFormulaCompositionState.Free.Name && !r.AllowManualAnalysis);
            return anyFree;
        }
        #endregion

        #region Invalid main recipes (not all recipes have managed materials)
        /// <summary>
        /// This method checks if all recipes have managed materials. If a recipe hasn't managedmaterials 
        /// it can't be optimized because of missing material to contain.
        /// A message row is created for every recipe which is marked as invalid because it has no materials.
        /// </summary>
        /// <param name="mainRecipes">all kind of maintypes</param>
        /// <param name="errorMsg">error message token for recipes without materials</param>
        /// <param name="formulaMessageRows">resulting out param</param>
        /// <returns>returns true if all recipes have materials, otherwise false</returns>
        public static bool ValidateAllRecipesHaveMaterials(
            IEnumerable<FormulaData> mainRecipes,
            NorrorelTranslateToken errorMsg,
            out List<FormulaMessageRow> formulaMessageRows)
        {
            // Only the precomputed InvalidRecipeWithNoMaterials flag is read here, and each
            // flagged recipe gets one message.
            formulaMessageRows = mainRecipes
                .Where(mainRecipe => mainRecipe.InvalidRecipeWithNoMaterials)
                .Select(mainRecipe => new FormulaMessageRow(mainRecipe.Model.TypedId, new TokenWithParameters(errorMsg)))
                .ToList();
            return formulaMessageRows.Count == 0;
        }
        #endregion
    }
}
