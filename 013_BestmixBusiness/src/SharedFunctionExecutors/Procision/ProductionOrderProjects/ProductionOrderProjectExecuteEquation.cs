using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectExecuteEquation))]
public class ProductionOrderProjectExecuteEquation : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
    /// <summary>
    /// Runs the template's equation on the project's main production orders (with their includes), then
    /// folds the changed lot analysis values and the change flags back into the shared state.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectExecuteEquation requires ProductionOrderProjectSharedState");

        var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
        var executeArg = args.Json.FromJson<ProductionOrderProjectExecuteEquationArg>();
        Ensure.That(executeArg != null, "SharedFunction ProductionOrderProjectExecuteEquation requires ProductionOrderProjectExecuteEquationArg");

        var equation = await BusinessServices.DomainObjectCache.Cache<Equation>(executeArg.EquationId);
        Ensure.NotNull(equation, "SharedFunction ProductionOrderProjectExecuteEquation requires equation");

        if (!BusinessServices.Context.Session.PermissionSet.IsPermittedBySubscription(equation))
        {
            return FunctionResponse.Fail(BestmixToken.UILabel_Equation_NoValidSubscriptionToExecute);
        }

        // Includes are run together with their main order, so only the main orders are passed on.
        var mainProductionOrders = executeArg.ProductionOrderIds
            .Select(id => sharedState.ProductionOrdersById.GetValueForKey(id))
            .Where(x => x != null && x.IsMain)
            .ToList();
        if (!mainProductionOrders.Any())
        {
            return FunctionResponse.Ok();
        }

        var includesByMainProductionOrderId = mainProductionOrders.ToDictionary(x => x.Id, x => ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(x, sharedState));
        var productionOrderTemplates = mainProductionOrders.Select(x => sharedState.ProductionOrderTemplatesById.GetValueForKey(x.TemplateId)).Where(x => x != null).Distinct().ToList();
        var lotsById = sharedState.LotsById;

        var originalUnitSystemId = BusinessServices.WorkingDataSet.UnitSystemId;
        var originalCompositionDisplayTypeName = BusinessServices.WorkingDataSet.CompositionDisplayTypeName;
        var hasDifferentWorkingDataSet = originalUnitSystemId != equation.UnitSystemId || originalCompositionDisplayTypeName != BestmixCompositionDisplayType.InPercent.Name;

        var equationResultsWrapper = new List<ProductionOrderEquationResultWrapper>();
        if (hasDifferentWorkingDataSet)
        {
            ApplyEquationWorkingDataSet(equation);
        }
        try
        {
            var helper = await ExecuteProcisionEquationHelper.BuildExecuteProcisionEquationHelper(BusinessServices, sharedState.NutrientsById);
            equationResultsWrapper = await helper.Execute(mainProductionOrders, includesByMainProductionOrderId, productionOrderTemplates, lotsById, equation, false, false);
        }
        finally
        {
            if (hasDifferentWorkingDataSet)
            {
                ReinstateOriginalWorkingDataSet(originalUnitSystemId, originalCompositionDisplayTypeName);
            }

            ApplyLotOverlayAnalysisValuesFromEquation(mainProductionOrders, lotsById, equationResultsWrapper);

            // Orders whose analysis the equation changed are marked, so the project saves them.
            foreach (var wrapper in equationResultsWrapper.Where(x => x.ChangeManagement != null && x.ChangeManagement.Changes.IsDirty(ProductionOrderChanges.Analysis)))
            {
                sharedState.ChangeManagement.ProductionOrderIdsWithChanges.Add(wrapper.MainProductionOrderId);
            }

            await RecalculateAnalysisDisplayValues(mainProductionOrders);
        }

        // The helper stops at the first failure, which is then the last result.
        var failedWrapper = equationResultsWrapper.FirstOrDefault(x => x.IsFailed);
        if (failedWrapper != null)
        {
            return FunctionResponse.Fail(failedWrapper.FailureReason);
        }
        return FunctionResponse.Ok();
    }

    /// <summary>
    /// Overlays results of the analysis values from the Equation (only changed LotOverlayAnalyses) for each MainProductionOrder (which travels over the wire)
    /// </summary>
    /// <param name="mainProductionOrders">MainProductionOrders to set the AnalysisValues on</param>
    /// <param name="lotsById">Lots that are displayed and varied on in the equation and that might have a HeadLot to overlay lot with</param>
    /// <param name="equationResultsWrapper">Contains all results (for every MainProductionOrderId and LotId) for each nutrient id that has a change from the equation except for the HeadLot if the ProductionOrder does not contain that Lot</param>
    private static void ApplyLotOverlayAnalysisValuesFromEquation(
        List<ProductionOrder> mainProductionOrders,
        Dictionary<int, Lot> lotsById,
        List<ProductionOrderEquationResultWrapper> equationResultsWrapper)
    {
        // Orders with no matching equation result keep their existing overlays untouched.
        foreach (var mainProductionOrder in mainProductionOrders)
        {
            var equationResultWrapper = equationResultsWrapper.FirstOrDefault(x => x.MainProductionOrderId == mainProductionOrder.Id);
            if (equationResultWrapper != null)
            {
                // Overlays are replaced, not merged, so lots no longer reported as changed lose
                // their previous overlay.
                mainProductionOrder.ProductionOrderLotOverlayAnalysis.Clear();
                var changedNutrientIdsByLotId = equationResultWrapper.ChangedNutrientIdsByLotId;

                var changedLotIds = changedNutrientIdsByLotId.Keys.ToHashSet();

                // Only lots known to lotsById that the equation changed are overlaid, and lots
                // with IgnoreLotAnalysis on any optimization info of this order are left out.
                var productionOrderLotOverlayAnalyses = lotsById
                    .Where(x => changedLotIds.Contains(x.Key))
                    .Where(x => mainProductionOrder.ProductionOrderOptimizationInfos.Where(y => y.IgnoreLotAnalysis).All(y => y.Lot.Id != x.Key))
                    .Select(x => new ProductionOrderLotOverlayAnalysis(
                         x.Key, 
                         new AnalysisValueCollection(x.Value.Analysis.Where(y => changedNutrientIdsByLotId.GetValueForKey(x.Key).Contains(y.NutrientId)))));
                mainProductionOrder.ProductionOrderLotOverlayAnalysis.AddRange(productionOrderLotOverlayAnalyses);
            }
        }
    }

    /// <summary>
    /// Switches to the equation's unit system and percent display; pair with
    /// ReinstateOriginalWorkingDataSet to restore the caller's settings.
    /// </summary>
    private void ApplyEquationWorkingDataSet(Equation equation)
    {
        BusinessServices.WorkingDataSet.UnitSystemId = equation.UnitSystemId;
        BusinessServices.WorkingDataSet.CompositionDisplayTypeName = BestmixCompositionDisplayType.InPercent.Name;
    }

    private void ReinstateOriginalWorkingDataSet(int? originalUnitSystemId, string? originalCompositionDisplayTypeName)
    {
        BusinessServices.WorkingDataSet.UnitSystemId = originalUnitSystemId;
        BusinessServices.WorkingDataSet.CompositionDisplayTypeName = originalCompositionDisplayTypeName;
    }

    private async Task RecalculateAnalysisDisplayValues(List<ProductionOrder> productionOrders)
    {
        foreach (var productionOrder in productionOrders)
        {
            var analysisCalculator = await AnalysisCalculatorFactory.BuildAnalysisCalculator(productionOrder, BusinessServices, productionOrder.PerBaseForAnalysisUnit);

            analysisCalculator.CalculateAnalysisDisplayValues();
        }
    }
}
