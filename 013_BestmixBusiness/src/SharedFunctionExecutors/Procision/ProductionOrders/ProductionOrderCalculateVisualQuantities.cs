/*
 * Recalculates the visual quantities of the production order in Entity, using a unit converter
 * built from the business services and a fresh working data set over the current context. The
 * leading-weight setting from application settings is passed through to the helper. The Ok
 * response carries no data, so nothing calculated is sent back in it.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;
using Domain.DomainObjects.Procision;

[ExecutesSharedFunction("ProductionOrderCalculateVisualQuantities")]
public class ProductionOrderCalculateVisualQuantities : BestmixSharedFunctionExecutor<ProductionOrder>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        WorkingDataSet workingDataSet = new(BusinessServices.Context);
        var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);
        ProductionOrderCalculateVisualValuesHelper.CalculateVisualQuantities(Entity, unitConverter, workingDataSet, BusinessServices.ApplicationSettings.LeadingWeightInProductionOrderName);
        return FunctionResponse.Ok();
    }
}
