/*
 * Returns the rows for sum-type internal material constraints on a production order, consolidated
 * across the main order and its includes. It reads the material tree and the per-node data from
 * the shared state passed through the call. It then picks the parent visual amount percentage,
 * which is the include's node value or 100 for a main order, and consolidates the nodes by
 * material id and type. Finally it calculates the constraint sum values, then builds the material
 * rows followed by the summary rows and returns them as JSON.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
	/// <summary>
	/// This should only be called for model composition composition, because blending planning does this
	/// client-side alone so no need to make expensive operation to server just because ratio constraints
	/// is set someplace!
	/// </summary>
	[ExecutesSharedFunction("ProductionOrderGetConsolidatedInternalConstraintsSum")]
	public sealed class ProductionOrderGetConsolidatedInternalConstraintsSum : BestmixSharedFunctionExecutor<ProductionOrder>
	{
		public override Task<FunctionResponse> Execute(FunctionArgument args)
		{
			// The shared state is only available in a client context, so the call is refused
			// anywhere else.
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderGetConsolidatedInternalConstraintsRatio requires ProductionOrderSharedState");
			var productionOrderSharedState = (ProductionOrderSharedState)args.PassThroughObject!;
			var materialTree = productionOrderSharedState.MaterialTree;
			var materialDataByNodeId = productionOrderSharedState.ProductionOrderDataByNodeId;
			// This stays null for a main order, so ConsolidateNodes gets no include id.
			NorrorelTypedId? includeId = null;
			double? parentProductionOrderVisualAmountPercentageMain;
			if (Entity.IsInclude)
			{
				includeId = Entity.GetTypedId();
				var nodeId = ProductionOrderMaterialTreeHelper.GetNodeIdForInclude(materialTree, includeId);
				// The include's percentage is read from its node in the tree and may be null; it
				// is passed on unchanged.
				parentProductionOrderVisualAmountPercentageMain = materialDataByNodeId[nodeId].ProductionOrderVisualAmountPercentageMain;
			}
			else
			{
				parentProductionOrderVisualAmountPercentageMain = 100;
			}
			var materialDataForMainAndIncludeByMaterialIdAndType = ProductionOrderCalculateExtraConstraintValuesHelper.ConsolidateNodes(materialTree, materialDataByNodeId, includeId);
			// This runs before either row helper, and both helpers are given the same constraint
			// collection and consolidated data.
			ProductionOrderCalculateExtraConstraintValuesHelper.CalculateConsolidatedInternalMaterialConstraintSumValues(Entity.ProductionOrderInternalMaterialConstraints, materialDataForMainAndIncludeByMaterialIdAndType, parentProductionOrderVisualAmountPercentageMain);
			var internalMaterialConstraintRows = new InternalMaterialConstraintRowCollection();
			internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetConsolidatedInternalConstraintSumMaterialsRows(Entity.ProductionOrderInternalMaterialConstraints, materialDataForMainAndIncludeByMaterialIdAndType, parentProductionOrderVisualAmountPercentageMain));
			// Summary rows are appended only after all material rows.
			internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetConsolidatedInternalConstraintSumSummaryRows(Entity.ProductionOrderInternalMaterialConstraints));
			return Task.FromResult(FunctionResponse.Ok().WithJsonObject(internalMaterialConstraintRows));
		}
	}
}
