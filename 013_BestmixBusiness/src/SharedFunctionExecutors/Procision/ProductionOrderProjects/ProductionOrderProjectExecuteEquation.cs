using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(ProductionOrderProjectExecuteEquation))]
public class ProductionOrderProjectExecuteEquation : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
{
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
