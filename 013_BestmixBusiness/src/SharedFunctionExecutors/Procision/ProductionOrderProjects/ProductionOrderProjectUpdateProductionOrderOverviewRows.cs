/*
 * Fills the computed columns of a project's production order overview rows. The rows arrive as
 * JSON. Each row's order is looked up first in client-side shared state and then in the list
 * object cache, and its optimization result comes from shared state. Status, price and quantities
 * converted from base units into the active unit system are written onto the rows, and the same
 * collection is returned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
	[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectUpdateProductionOrderOverviewRows))]
	public class ProductionOrderProjectUpdateProductionOrderOverviewRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderProjectSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderProjectUpdateProductionOrderOverviewRows requires ProductionOrderProjectSharedState");

			var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;
			var overviewRows = args.Json.FromJson<ProductionOrderProjectProductionOrderRowCollection>()!;
			Ensure.NotNull(overviewRows, "SharedFunction ProductionOrderProjectUpdateProductionOrderOverviewRows requires ProductionOrderProjectProductionOrderRowCollection");

			var conversionHelper = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
			foreach (var productionOrderOverviewRow in overviewRows)
			{
				// Orders missing from shared state fall back to the cached list object. The
				// as-cast gives null when that object is not an IHasBasalQuantity.
				var productionOrder = sharedState.ProductionOrdersById.GetValueForKey(productionOrderOverviewRow.Id) 
				                      ?? BusinessServices.ListObjectCache.Get<ListProductionOrder>(productionOrderOverviewRow.Id) as IHasBasalQuantity;
				var optimizationResult = sharedState.OptimizationResultsByProductionOrderId.GetValueForKey(productionOrderOverviewRow.Id);

				// Unused rows show Loaded. Used rows show Infeasible when no optimization result
				// exists, Suboptimal when the result is flagged suboptimal, and Optimal otherwise.
				productionOrderOverviewRow.OptimizationStatusName = productionOrderOverviewRow.Use 
					? (optimizationResult switch
					{
						null => BestmixFormulaOptimizationStatus.Infeasible,
						{ IsSubOptimal: true } => BestmixFormulaOptimizationStatus.Suboptimal,
						_ => BestmixFormulaOptimizationStatus.Optimal
					}).Name
					: BestmixFormulaOptimizationStatus.Loaded.Name;
				productionOrderOverviewRow.VisualQuantity = conversionHelper.ConvertValueFromBaseToUnitSystem(productionOrder.Quantity);
				productionOrderOverviewRow.VisualIngoingQuantity = conversionHelper.ConvertValueFromBaseToUnitSystem(productionOrder.IngoingQuantity);
				// Price stays null when the order has no optimization result.
				productionOrderOverviewRow.VisualPrice = optimizationResult?.Price;
			}

			return FunctionResponse.Ok(overviewRows);
		}
	}
}
