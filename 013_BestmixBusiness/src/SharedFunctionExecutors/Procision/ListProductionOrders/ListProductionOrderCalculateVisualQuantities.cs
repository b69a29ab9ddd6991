/*
 * Recomputes the displayed quantities of a production order list row. It builds a working data set
 * over the current context and a unit converter, then hands both to the production order
 * visual-values helper, along with the configured leading-weight name setting. The helper updates
 * the entity in place.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.Trackers.Procision;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ListProductionOrders
{
	[ExecutesSharedFunction(nameof(SharedFunction.ListProductionOrderCalculateVisualQuantities))]
	public sealed class ListProductionOrderCalculateVisualQuantities : BestmixSharedFunctionExecutor<ListProductionOrder>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			var wds = new WorkingDataSet(BusinessServices.Context);
			var unitConverter = await UnitConverterFactory.BuildUnitConverter(BusinessServices);

			ProductionOrderCalculateVisualValuesHelper.CalculateVisualQuantities(Entity, unitConverter, wds, BusinessServices.ApplicationSettings.LeadingWeightInProductionOrderName);

			return FunctionResponse.Ok();
		}
	}
}
