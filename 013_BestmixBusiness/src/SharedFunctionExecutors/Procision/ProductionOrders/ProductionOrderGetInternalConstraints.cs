/*
 * Builds the display rows for one kind of internal material constraint on a production order:
 * combination, sum or ratio, chosen by the type name in args.String. The material tree and
 * per-node data come from a shared state that is available only on the client. For an include, its
 * node in the tree supplies the node id and the parent percentage; a main order uses node 0 and
 * 100. Each branch filters the entity's constraints to that type and calculates their values, the
 * combination path doing this asynchronously through a helper instance. It then builds the
 * material rows, repoints rows for included production orders to their products, and appends the
 * summary rows for that type. An unrecognized type name yields an empty row collection.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders
{
	[ExecutesSharedFunction("ProductionOrderGetInternalConstraints")]
	public sealed class ProductionOrderGetInternalConstraints : BestmixSharedFunctionExecutor<ProductionOrder>
	{
		public override async Task<FunctionResponse> Execute(FunctionArgument args)
		{
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderGetInternalConstraints requires ProductionOrderSharedState");
			var sharedState = (ProductionOrderSharedState)args.PassThroughObject!;

			// This value must be non-empty, because it is compared against the Name of each
			// constraint type below.
			Ensure.NotNullOrEmpty(args.String, "SharedFunction ProductionOrderGetInternalConstraints requires Internal constraint type name");
			var internalConstraintTypeName = args.String;

			// Only the combination branch uses this instance; the sum and ratio calculations are
			// static calls.
			var productionOrderExtraConstraintHelper = new ProductionOrderCalculateExtraConstraintValuesHelper(BusinessServices);
			var materialTree = sharedState.MaterialTree;
			var materialDataByNodeId = sharedState.ProductionOrderDataByNodeId;
			// A main order keeps node 0, which the calculation helpers receive as nodeId.
			var nodeId = 0;
			double parentProductionOrderVisualAmountPercentageMain;
			if (Entity.IsInclude)
			{
				nodeId = ProductionOrderMaterialTreeHelper.GetNodeIdForInclude(materialTree, Entity.GetTypedId());
				// A null percentage becomes 0 here, whereas the consolidated sum executor passes
				// null on.
				parentProductionOrderVisualAmountPercentageMain = materialDataByNodeId[nodeId].ProductionOrderVisualAmountPercentageMain.GetValueOrDefault();
			}
			else
			{
				parentProductionOrderVisualAmountPercentageMain = 100;
			}
			var internalMaterialConstraintRows = new InternalMaterialConstraintRowCollection();
			var internalMaterialConstraints = new InternalMaterialConstraintCollection();
			if (internalConstraintTypeName == BestmixInternalMaterialConstraintType.MainComb.Name)
			{
				internalMaterialConstraints.AddRange(Entity.ProductionOrderInternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainComb));
				await productionOrderExtraConstraintHelper.CalculateInternalCombinationMaterialConstraintValues(
					internalMaterialConstraints,
					materialTree, nodeId, materialDataByNodeId,
					parentProductionOrderVisualAmountPercentageMain
				);
				internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetInternalConstraintMaterialsRows(
					Entity, internalMaterialConstraints, materialTree, materialDataByNodeId
				));
				// This runs before the summary rows are added, so only the material rows are
				// rewritten.
				ReplaceIncludedProductionOrders(internalMaterialConstraintRows, sharedState.ProductionOrdersById);
				internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetInternalCombinationConstraintSummaryRows(internalMaterialConstraints));
			}
			else if (internalConstraintTypeName == BestmixInternalMaterialConstraintType.MainSum.Name)
			{
				internalMaterialConstraints.AddRange(Entity.ProductionOrderInternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainSum));
				ProductionOrderCalculateExtraConstraintValuesHelper.CalculateInternalConstraintValues(
					internalMaterialConstraints, materialTree, nodeId, materialDataByNodeId,
					parentProductionOrderVisualAmountPercentageMain
				);
				internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetInternalConstraintMaterialsRows(
					Entity, internalMaterialConstraints, materialTree, materialDataByNodeId
				));
				ReplaceIncludedProductionOrders(internalMaterialConstraintRows, sharedState.ProductionOrdersById);
				internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetInternalSumConstraintSummaryRows(internalMaterialConstraints));
			}
			else if (internalConstraintTypeName == BestmixInternalMaterialConstraintType.MainRatio.Name)
			{
				internalMaterialConstraints.AddRange(Entity.ProductionOrderInternalMaterialConstraints.Where(x => x.ExtraConstraintType == BestmixInternalMaterialConstraintType.MainRatio));
				ProductionOrderCalculateExtraConstraintValuesHelper.CalculateInternalConstraintValues(
					internalMaterialConstraints, materialTree, nodeId, materialDataByNodeId,
					parentProductionOrderVisualAmountPercentageMain
				);
				internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetInternalConstraintMaterialsRows(
					Entity, internalMaterialConstraints, materialTree, materialDataByNodeId
				));
				ReplaceIncludedProductionOrders(internalMaterialConstraintRows, sharedState.ProductionOrdersById);
				internalMaterialConstraintRows.AddRange(ProductionOrderGetInternalConstraintRowsHelper.GetInternalRatioConstraintSummaryRows(internalMaterialConstraints));
			}
			// The rows are wrapped in a new FunctionArgument, while the consolidated sum executor
			// puts the JSON on the response directly.
			return FunctionResponse.Ok(new FunctionArgument().WithJsonObject(internalMaterialConstraintRows));
		}

		/// <summary>
		/// Rows whose material is an included production order are repointed to that order's
		/// product: the type name becomes Product and MaterialId becomes the order's ProductId. For
		/// example, a ProductionOrder row with id 12 becomes a Product row carrying the ProductId
		/// of order 12. Every such id must be a key in the dictionary, otherwise the indexer throws
		/// KeyNotFoundException.
		/// </summary>
		private static void ReplaceIncludedProductionOrders(InternalMaterialConstraintRowCollection internalMaterialConstraintRows,
			System.Collections.Concurrent.ConcurrentDictionary<int, ProductionOrder> includedProductionOrdersById)
		{
			internalMaterialConstraintRows
				.Where(x => x.MaterialTypeName == BestmixDomainType.ProductionOrder.Name)
				.ForEach(x =>
				{
					var includedProductionOrder = includedProductionOrdersById[x.MaterialId];
					x.MaterialTypeName = BestmixDomainType.Product.Name;
					x.MaterialId = includedProductionOrder.ProductId;
				});
		}
	}
}
