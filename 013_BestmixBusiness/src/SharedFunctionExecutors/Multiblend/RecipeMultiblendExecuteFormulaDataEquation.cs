/*
 * Runs a cached equation against selected main recipe formulas of a multiblend, dimension by
 * dimension, and returns the results per dimension. For each dimension with requested recipe ids,
 * it gathers the main formulas, initializes their recipe models and executes the equation through
 * ExecuteFormulaDataEquationHelper. When the equation's unit system or the percent display differs
 * from the shared working data set, ApplyEquationWorkingDataSet switches that set beforehand and
 * ReinstateOriginalWorkingDataSet restores it afterwards. Otherwise
 * RecalculateAnalysisDisplayValues refreshes display values in place.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Multiblend;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Domain.Trackers.Multiblend;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction("RecipeMultiblendExecuteFormulaDataEquation", false)]
public class RecipeMultiblendExecuteFormulaDataEquation : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");

        Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendExecuteFormulaDataEquation requires RecipeMultiblendSharedState");
        var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject!;

        var executeArg = args.Json!.FromJson<RecipeMultiblendExecuteFormulaDataEquationArg>();
        Ensure.That(executeArg != null, "SharedFunction RecipeMultiblendExecuteFormulaDataEquation requires RecipeMultiblendExecuteFormulaDataEquationArg");

        var equation = await BusinessServices.DomainObjectCache.Cache<Equation>(executeArg!.EquationId, true);

        Ensure.NotNull(equation, "SharedFunction RecipeMultiblendExecuteFormulaDataEquation requires equation");

        //Not according to permissionset per datasource, but for the entire application
        if (!BusinessServices.Context.Session.PermissionSet.IsPermittedBySubscription(equation))
        {
            // This fails before the state is synced or the working data set is switched, so
            // nothing has to be restored.
            return FunctionResponse.Fail(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute);
        }

        await sharedState.SyncDataForOptimization();
        // Nothing in this method sets this back to false.
        sharedState.ProcessValuesFromEquation = true;

        var formulaDataHelper = new FormulaDataHelper(BusinessServices);

        // This is computed once and applies to every dimension in the loop.
        var compareWithProduction = RecipeMultiblendDataHelper.CheckCompareAnalysisWithProduction(BusinessServices.Context.Permissions, Entity);

        var originalUnitSystemId = BusinessServices.WorkingDataSet.UnitSystemId;
        var originalCompositionDisplayTypeName = BusinessServices.WorkingDataSet.CompositionDisplayTypeName;
        // Example: with the working data set on unit system 3 in percent and an equation on unit
        // system 3, this is false and no switching happens. With an equation on unit system 4, it
        // is true.
        var hasDifferentWorkingDataSet = originalUnitSystemId != equation.UnitSystemId || originalCompositionDisplayTypeName != BestmixCompositionDisplayType.InPercent.Name;

        var equationResultsByDimensionId = new Dictionary<int, List<FormulaDataEquationResultWrapper>>();

        var helper = new RecipeMultiblendDimensionHelper(Entity);
        // For multi-dimension entities, the helper builds the list starting from FirstDimensionId,
        // so later dimensions are processed as well.
        var dimensionIds = Entity.IsMultiDimension ? helper.GetOrderedListOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId) : new List<int> { sharedState.CurrentDimensionId }; // for single dimension, run it for the current dimension
        foreach (var dimensionId in dimensionIds)
        {
            var recipeIds = executeArg.RecipeIdsByDimensionId.GetValueForKey(dimensionId);
            // Dimensions without requested ids are skipped and get no entry in the returned
            // dictionary.
            if (recipeIds.IsNullOrEmpty())
            {
                continue;
            }

            List<FormulaDataEquationResultWrapper>? equationResultsWrapper = null;

            var dimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
            dimensionData.CompareWithProduction.ResetSupplyValues();
            var mainFormulas = sharedState.Dimensions.GetMainFormulasByRecipeIdsWithoutSyncData(Entity, dimensionId, recipeIds);

            if (compareWithProduction)
            {
                // Linked active products join the main formulas, so execution, restoring and
                // redisplay also cover them.
                mainFormulas.AddRange(sharedState.Dimensions.GetLinkedActiveProductsWithoutSyncData(recipeIds, dimensionId));
            }

            if (hasDifferentWorkingDataSet)
            {
                // This must come before InitializeRecipeModels so the models are initialized under
                // the switched working data set.
                await ApplyEquationWorkingDataSet(equation, mainFormulas, sharedState, dimensionData);
            }

            await formulaDataHelper.InitializeRecipeModels(Entity, mainFormulas, dimensionData.Formulas, sharedState.GlobalFormulaRelatedData, dimensionData.DimensionFormulaRelatedData, sharedState.ExternalConstraintsById, sharedState.INutrientsById, false);

            try
            {
                // The builder call is awaited first, and its result then executes the equation
                // outside the editor and not as a simulation.
                equationResultsWrapper = await (await ExecuteFormulaDataEquationHelper.BuildExecuteFormulaDataEquationHelper(BusinessServices, sharedState.ChangeManagement.RecipeChanges, sharedState.INutrientsById))
                    .Execute(mainFormulas, equation, Entity, runsInEditor: false, simulation: false);
            }
            finally
            {
                // The finally block restores the working data set even if execution throws. In
                // that case the wrapper list is null, the set is empty, and no supply values are
                // recalculated.
                var changedSupplyValues = equationResultsWrapper == null || !BusinessServices.ApplicationSettings.RecipeCalculateSupplySumRatio ? new HashSet<NorrorelTypedId>() : equationResultsWrapper.Where(x => x.ChangedSupplyValues).Select(x => x.FormulaTypedId).ToHashSet();
                // A calculator exists only when some formula changed its supply values. That is
                // what lets CalculateSupplyValues dereference it with "!".
                var nutrientExpressionsCalculator = changedSupplyValues.Any() ? new NutrientExpressionsCalculator(sharedState.INutrientsById) : null;

                if (hasDifferentWorkingDataSet)
                {
                    await ReinstateOriginalWorkingDataSet(nutrientExpressionsCalculator, changedSupplyValues, originalUnitSystemId, originalCompositionDisplayTypeName, mainFormulas, sharedState, dimensionData);
                }
                else
                {
                    await RecalculateAnalysisDisplayValues(nutrientExpressionsCalculator, changedSupplyValues, mainFormulas);
                }
            }

            //assume it's all success or fail
            var firstEquationResultWrapper = equationResultsWrapper.Last();
            if (firstEquationResultWrapper.IsFailed)
            {
                return FunctionResponse.Fail(firstEquationResultWrapper.FailureReason);
            }

            equationResultsByDimensionId[dimensionId] = equationResultsWrapper;
            equationResultsWrapper = null;
        }

        // Keys are dimension ids; each value holds the wrappers produced for that dimension's
        // formulas.
        return FunctionResponse.Ok(equationResultsByDimensionId);
    }

    /// <summary>
    /// Points the shared working data set at the equation's unit system in percent and
    /// pre-initializes the formulas again. It then visualizes only the second group that Partition
    /// returns for the FormulaAnalysisInitialized dirty check.
    /// </summary>
    private async Task ApplyEquationWorkingDataSet(Equation equation, List<FormulaData> mainFormulas, RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData)
    {
        BusinessServices.WorkingDataSet.UnitSystemId = equation.UnitSystemId;
        BusinessServices.WorkingDataSet.CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name;
        await FormulaDataHelper.PreInitializeFormulas(mainFormulas, BusinessServices);

        var formulaDataWithoutCalculatedFormulaAnalysis = mainFormulas.Partition(x => x.InitializationPhase.IsDirty(FormulaInitializationPhase.FormulaAnalysisInitialized)).Item2;
        var formulaDataVisualizeDataHelper = new FormulaDataVisualizeDataHelper(BusinessServices);

        await formulaDataVisualizeDataHelper.VisualizeAllData(Entity, formulaDataWithoutCalculatedFormulaAnalysis, sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, sharedState.ExternalConstraintsById, true, true, true, true);
    }

    private async Task CalculateSupplyValues(NutrientExpressionsCalculator? nutrientExpressionsCalculator, HashSet<NorrorelTypedId> changedSupplyValues, List<FormulaData> mainFormulas)
    {
        foreach (var formula in mainFormulas)
        {
            await CalculateSupplyValues(nutrientExpressionsCalculator, changedSupplyValues, formula);
        }
    }

    /// <summary>
    /// Only formulas whose typed id is in changedSupplyValues get their supply-fixed expressions
    /// rebuilt; all others are left as they are.
    /// </summary>
    private async Task CalculateSupplyValues(NutrientExpressionsCalculator? nutrientExpressionsCalculator, HashSet<NorrorelTypedId> changedSupplyValues, FormulaData formula)
    {
        if (changedSupplyValues.Contains(formula.GetTypedId()))
        {
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(formula, BusinessServices);
            nutrientExpressionsCalculator!.CalculateSupplyFixedExpressions(analysisCalculator);
        }
    }

    /// <summary>
    /// Restores the original unit system and display type and pre-initializes again. When the
    /// setting is on, it recalculates the changed supply values. It then visualizes all main
    /// formulas, not just a subset, so each one shows values under the original settings.
    /// </summary>
    private async Task ReinstateOriginalWorkingDataSet(NutrientExpressionsCalculator? nutrientExpressionsCalculator, HashSet<NorrorelTypedId> changedSupplyValues, int? originalUnitSystemId, string originalCompositionDisplayTypeName, List<FormulaData> mainFormulas, RecipeMultiblendSharedState sharedState, RecipeMultiblendDimensionData dimensionData)
    {
        BusinessServices.WorkingDataSet.UnitSystemId = originalUnitSystemId;
        BusinessServices.WorkingDataSet.CompositionDisplayTypeName = originalCompositionDisplayTypeName;
        await FormulaDataHelper.PreInitializeFormulas(mainFormulas, BusinessServices);

        if (BusinessServices.ApplicationSettings.RecipeCalculateSupplySumRatio)
        {
            await CalculateSupplyValues(nutrientExpressionsCalculator, changedSupplyValues, mainFormulas);
        }

        var formulaDataVisualizeDataHelper = new FormulaDataVisualizeDataHelper(BusinessServices);
        await formulaDataVisualizeDataHelper.VisualizeAllData(Entity, mainFormulas, sharedState.GlobalFormulaRelatedData.MultiblendFormulaCache, dimensionData.DimensionFormulaRelatedData, dimensionData.Formulas, sharedState.ExternalConstraintsById, true, true, true, true);
    }

    /// <summary>
    /// Used when the working data set was never switched. For each formula, supply values are
    /// handled first, then display values are calculated from a HasAnalysis built from the
    /// formula's analysis fields.
    /// </summary>
    private async Task RecalculateAnalysisDisplayValues(NutrientExpressionsCalculator? nutrientExpressionsCalculator, HashSet<NorrorelTypedId> changedSupplyValues, List<FormulaData> mainFormulas)
    {
        foreach (var formula in mainFormulas)
        {
            if (BusinessServices.ApplicationSettings.RecipeCalculateSupplySumRatio)
            {
                await CalculateSupplyValues(nutrientExpressionsCalculator, changedSupplyValues, formula);
            }

            var hasAnalysis = new Bestmix.Domain.DomainObjects.Formulas.HasAnalysis(formula.AnalysisBase, formula.PerBaseForAnalysisUnit, formula.AnalysisBaseValue, formula.ReferenceNutrientBase, formula.ReferenceNutrientId, formula.ReferenceNutrientValue, formula.Density, formula.Analysis);
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(hasAnalysis, BusinessServices, hasAnalysis.PerBaseForAnalysisUnit);
            analysisCalculator.CalculateAnalysisDisplayValues();
        }
    }
}
