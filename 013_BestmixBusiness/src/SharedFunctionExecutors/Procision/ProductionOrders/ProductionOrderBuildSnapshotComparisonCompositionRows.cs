/*
 * Builds the rows of a grid that compares a production order's composition across its snapshots: a
 * status row, an optional price row, one row per material tree node, and extra top-level rows for
 * ingredients found in snapshots but not in the tree. Snapshot contexts and snapshot data are
 * parallel lists read by the same index, and each row holds one value per snapshot. Each value is
 * formatted against the value of the snapshot before it. The original-material pass runs first
 * because it fills a per-snapshot dictionary of replaced or extra nodes, which the new-material
 * pass then turns into rows.
 */
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain.NorrorelEnums;
using GridFieldKeys = Bestmix.Domain.NorrorelEnums.GridFieldKeys;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrders;

[ExecutesSharedFunction("ProductionOrderBuildSnapshotComparisonCompositionRows", false)]
public class ProductionOrderBuildSnapshotComparisonCompositionRows : BestmixSharedFunctionExecutor<ProductionOrder>
{
	/// <summary>
	/// The price row's tree node uses this fixed negative position, and its display sequence uses
	/// the next constant.
	/// </summary>
	private const int _priceRowTreePosition = -2;
	private const int _priceRowDisplayOrderInGrid = -2;

	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// The shared state arrives as an in-memory pass-through object, so this function may only
		// run in a client context.
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "ProductionOrderSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction ProductionOrderBuildSnapshotComparisonCompositionRows requires ProductionOrderSharedState");

		var productionOrderSharedState = (ProductionOrderSharedState)args.PassThroughObject;
		var buildSnapshotRowsArg = args.Json.FromJson<ProductionOrderBuildSnapshotComparisonCompositionRowsArg>();

		Ensure.That(buildSnapshotRowsArg != null, "SharedFunction ProductionOrderBuildSnapshotComparisonCompositionRows requires ProductionOrderBuildSnapshotComparisonCompositionRowsArg");
		var snapshotRows = new ProductionOrderSnapshotComparisonCompositionRowCollection();
		var snapshotContexts = productionOrderSharedState.Snapshots.SnapshotContexts;
		var snapshotData = productionOrderSharedState.Snapshots.SnapshotData;

		// With no snapshots the result is an empty collection, without even the status row.
		if (!snapshotContexts.Any()) { return FunctionResponse.Ok(snapshotRows); }
		var statusRow = ProductionOrderSnapshotHelper.BuildStatusRow(snapshotContexts);
		snapshotRows.Add(statusRow);

		if (buildSnapshotRowsArg.ShowPrices)
		{
			var priceRow = BuildPriceRow(snapshotContexts, snapshotData, buildSnapshotRowsArg.PriceDecimals);
			snapshotRows.Add(priceRow);
		}

		var compositionRows = BuildCompositionRows(
			productionOrderSharedState,
			snapshotContexts,
			snapshotData,
			buildSnapshotRowsArg);

		snapshotRows.AddRange(compositionRows);

		return FunctionResponse.Ok(snapshotRows);
	}

	private static ProductionOrderSnapshotComparisonCompositionRow BuildPriceRow(List<ProductionOrderSnapshotContext> snapshotContexts,
				List<ProductionOrderSnapshotData> snapshotData, int numberOfDecimals)
	{
		var priceValues = new List<ProductionOrderSnapshotValue>();
		// Starts as null, so the first snapshot column is formatted with no earlier price to
		// compare against.
		double? previousPriceValue = null;

		for (var i = 0; i < snapshotContexts.Count; i++)
		{
			var snapshotContext = snapshotContexts[i];

			// Snapshot data is read by the context's index, so both lists must be in the same
			// order and the data list must be at least as long.
			var priceValue = snapshotData[i].Price;
			priceValues.Add(new ProductionOrderSnapshotValue(snapshotContext.SnapshotTime, numberOfDecimals).SetVisualValue(priceValue, previousPriceValue));
			previousPriceValue = priceValue;
		}

		// The tree node takes the price position in three slots and -1 in the third, and IsTopRow
		// marks this as a header-style row.
		var priceRow = new ProductionOrderSnapshotComparisonCompositionRow(new NorrorelTreeNode(_priceRowTreePosition, _priceRowTreePosition, -1, _priceRowTreePosition))
		{
			Description = BestmixToken.Field_Price.TokenTranslatedValue,
			DisplaySequence = _priceRowDisplayOrderInGrid,
			IsTopRow = true,
			SnapshotValues = priceValues,
			CustomColors = []
		};
		return priceRow;
	}

	private List<ProductionOrderSnapshotComparisonCompositionRow> BuildCompositionRows(
		ProductionOrderSharedState sharedState,
		List<ProductionOrderSnapshotContext> snapshotContexts,
		List<ProductionOrderSnapshotData> snapshotData,
		ProductionOrderBuildSnapshotComparisonCompositionRowsArg buildSnapshotRowsArg)
	{
		var rows = new List<ProductionOrderSnapshotComparisonCompositionRow>();
		// Keys are snapshot indices, and each value collects the composition entries of that
		// snapshot that do not belong on an existing tree row.
		var newMaterialValuesByContext = new Dictionary<int, List<SnapshotCompositionNodeData>>();

		// This call must come first, because it fills newMaterialValuesByContext, which
		// AddNewMaterials only reads.
		AddOriginalMaterials(sharedState, snapshotContexts, snapshotData, buildSnapshotRowsArg, rows, newMaterialValuesByContext);

		AddNewMaterials(snapshotContexts, buildSnapshotRowsArg, rows, newMaterialValuesByContext, sharedState.MaterialTree);

		return rows;
	}

	private void AddOriginalMaterials(
		ProductionOrderSharedState sharedState,
		List<ProductionOrderSnapshotContext> snapshotContexts,
		List<ProductionOrderSnapshotData> snapshotData,
		ProductionOrderBuildSnapshotComparisonCompositionRowsArg buildSnapshotRowsArg,
		List<ProductionOrderSnapshotComparisonCompositionRow> rows,
		Dictionary<int, List<SnapshotCompositionNodeData>> newMaterialValuesByContext
	)
	{
		var tree = sharedState.MaterialTree;
		var allStructureNodes = tree.TreeNodesWithoutRoot.ToList();
		// The node count also serves as the id of the last node, because CheckNewMaterials
		// compares node ids against it, so tree node ids are expected to run from 1 to the count.
		var maxNodeNumber = allStructureNodes.Count;

		foreach (var structureNode in allStructureNodes)
		{
			// A parent id of 0 marks a top-level node, and only top-level nodes are checked for
			// substituted materials.
			var isStructureNodeInFirstLevel = structureNode.ParentNodeId == 0;

			//Get the material information of the row
			var structureNodeTypedId = tree.GetTypedIdForNodeId(structureNode.NodeId, false);
			IMaterial rowMaterial;
			// A production order node is shown as the product it makes, looked up through the
			// shared state's order and product maps.
			if (structureNodeTypedId.DomainTypeName == BestmixDomainType.ProductionOrder.Name)
			{
				var prootionOrder = sharedState.ProductionOrdersById[structureNodeTypedId.Id];
				var product = sharedState.ProductsById[prootionOrder.ProductId];
				rowMaterial = (IMaterial)BusinessServices.ListObjectCache.Get(product.GetTypedId().DomainType.ListObjectType, prootionOrder.ProductId);
			}
			else
			{
				rowMaterial = (IMaterial)BusinessServices.ListObjectCache.Get(structureNodeTypedId.DomainType.ListObjectType, structureNodeTypedId.Id);
			}

			//Get the material values for each snapshot
			var materialValues = new List<ProductionOrderSnapshotValue>();
			double? previousValue = null;
			for (var i = 0; i < snapshotContexts.Count; i++)
			{
				var snapshotContext = snapshotContexts[i];
				double? value = null;
				// A node absent from a snapshot leaves the value null for that column.
				if (snapshotData[i].SnapshotCompositionData.SnapshotCompositionDataByNodeId.TryGetValue(structureNode.NodeId, out var snapshotCompositionData))
				{
					// When a top-level node holds a different material in this snapshot, its entry
					// goes to the new-material list and this row's column stays null. The
					// substitute then shows up as its own row, if it is an ingredient.
					if (isStructureNodeInFirstLevel && IsSameMaterial(snapshotData, structureNodeTypedId, structureNode.NodeId, i) == false)
					{
						newMaterialValuesByContext.GetOrAddValueForKey(i, () => new List<SnapshotCompositionNodeData>()).Add(snapshotCompositionData);
					}
					else
					{
						value = GetValue(buildSnapshotRowsArg, snapshotCompositionData);
					}
				}

				AddMaterialValue(buildSnapshotRowsArg, materialValues, snapshotContext, previousValue, value);
				// The previous value is updated even when it is null, so each column is compared
				// only with the column directly before it.
				previousValue = value;
				// This runs for every node and snapshot, but it only acts when the current node is
				// the last tree node.
				CheckNewMaterials(snapshotData, newMaterialValuesByContext, maxNodeNumber, structureNode.NodeId, i);
			}

			//Build the row
			var compositionRowsItem = new ProductionOrderSnapshotComparisonCompositionRow(structureNode, rowMaterial, materialValues);
			rows.Add(compositionRowsItem);
		}
	}

	private void AddNewMaterials(
		List<ProductionOrderSnapshotContext> snapshotContexts,
		ProductionOrderBuildSnapshotComparisonCompositionRowsArg buildSnapshotRowsArg,
		List<ProductionOrderSnapshotComparisonCompositionRow> rows,
		Dictionary<int, List<SnapshotCompositionNodeData>> newMaterialValuesByContext,
		MaterialTree tree
	)
	{
		// New rows get node ids counting up from the tree's node count.
		var nodeCount = tree.TreeNodesWithoutRoot.Count();
		// Only ingredient entries become new rows; entries of any other domain type collected
		// earlier are dropped here.
		var newMaterials = newMaterialValuesByContext.Values
			.SelectMany(materials => materials)
			.Where(x => x.DomainTypeName == BestmixDomainType.Ingredient.Name)
			.Select(x => x.MaterialId)
			.ToHashSet();
		// DistinctBy keeps the first entry per material within a snapshot, so a material listed
		// twice in one snapshot supplies only its first value.
		var newMaterialValuesByContextByMaterialId = newMaterialValuesByContext
			.ToDictionary(context => context.Key, context => context.Value
				.Where(v => v.DomainTypeName == BestmixDomainType.Ingredient.Name)
				.DistinctBy(v => v.MaterialId)
				.ToDictionary(nodeData => nodeData.MaterialId, nodeData => nodeData)
			);

		// New materials are materials that appear for the first time in recipes. They are not a substitution of a material in the previous snapshot, but a new material
		// Loop all the materials added in order to create a new root row for the new material
		foreach (var materialRow in newMaterials)
		{
			var rowMaterial = BusinessServices.ListObjectCache.Get<ListIngredient>(materialRow);
			var materialValues = new List<ProductionOrderSnapshotValue>();
			double? previousValue = null;

			// Loop the snapshot context to create the material columns
			for (var i = 0; i < snapshotContexts.Count; i++)
			{
				// A column gets a value only if that snapshot recorded this material with a
				// positive material id; otherwise it stays null.
				double? value = null;
				var snapshotContext = snapshotContexts[i];
				// Get the node value for the column
				if (newMaterialValuesByContextByMaterialId.TryGetValue(i, out var nodeDataByMaterialId)
					&& nodeDataByMaterialId.TryGetValue(materialRow, out var snapshotCompositionData)
					&& snapshotCompositionData.MaterialId > 0)
				{
					value = GetValue(buildSnapshotRowsArg, snapshotCompositionData);
				}

				AddMaterialValue(buildSnapshotRowsArg, materialValues, snapshotContext, previousValue, value);
				previousValue = value;
			}

			// The compound assignment increments before use, so with 5 tree nodes the first new
			// row gets id 6 and the next gets 7. Parent 0 places each new row at the top level.
			var newRow = new ProductionOrderSnapshotComparisonCompositionRow(new NorrorelTreeNode(nodeCount += 1, 0, 0, 0), rowMaterial, materialValues);
			rows.Add(newRow);
		}
	}

	/// <summary>
	/// Builds a typed id from the snapshot entry's domain type and material id and compares it with
	/// the tree node's typed id. Returns false when the snapshot has no entry for the node.
	/// </summary>
	private static bool IsSameMaterial(List<ProductionOrderSnapshotData> snapshotData, NorrorelTypedId materialTypedId, int nodeId, int index)
	{
		if (snapshotData[index].SnapshotCompositionData.SnapshotCompositionDataByNodeId.TryGetValue(nodeId, out var snapshotCompositionData))
		{
			var materialTypeId = NorrorelTypedId.Create(snapshotCompositionData.DomainTypeName, snapshotCompositionData.MaterialId);
			return materialTypedId.Equals(materialTypeId);
		}

		return false;
	}

	private static void CheckNewMaterials(
		List<ProductionOrderSnapshotData> snapshotData,
		Dictionary<int, List<SnapshotCompositionNodeData>> newMaterialValuesByContext,
		int maxNodeNumber,
		int nodeId,
		int index
	)
	{
		// Example: with 5 tree nodes and 7 composition entries in snapshot i, the pass for node 5
		// appends entries 6 and 7 to snapshot i's new-material list. The key is created even when
		// there are no extra entries.
		if (nodeId == maxNodeNumber)
		{
			var newMaterialValues = newMaterialValuesByContext.GetOrAddValueForKey(index, () => new List<SnapshotCompositionNodeData>());
			var snapshotComposition = snapshotData[index].SnapshotCompositionData;
			var snapshotCompositionCount = snapshotComposition.SnapshotCompositionDataByNodeId.Count;

			if (snapshotCompositionCount > maxNodeNumber)
			{
				// The bound is inclusive and the entries are read by indexer, so the extra entries
				// must carry consecutive ids after the last tree node.
				for (var nodeIndex = nodeId + 1; nodeIndex <= snapshotCompositionCount; nodeIndex++)
				{
					var nodeValue = snapshotComposition.SnapshotCompositionDataByNodeId[nodeIndex];
					newMaterialValues.Add(nodeValue);
				}
			}
		}
	}

	private static void AddMaterialValue(ProductionOrderBuildSnapshotComparisonCompositionRowsArg buildSnapshotRowsArg, List<ProductionOrderSnapshotValue> materialValues,
		ProductionOrderSnapshotContext snapshotContext, double? previousValue, double? value)
	{
		// Composition values use CompositionDecimals and ValueOptionName, while the price row uses
		// PriceDecimals and no option.
		materialValues.Add(new ProductionOrderSnapshotValue(snapshotContext.SnapshotTime, buildSnapshotRowsArg.CompositionDecimals)
			.SetVisualValue(value, previousValue, buildSnapshotRowsArg.ValueOptionName));
	}

	private static double? GetValue(ProductionOrderBuildSnapshotComparisonCompositionRowsArg buildSnapshotRowsArg, SnapshotCompositionNodeData snapshotCompositionData)
	{
		// Matches the requested value type by key name: Percentage and AllocatedQuantity select
		// their own fields, and any other name, including an unknown one, falls back to quantity
		// per batch.
		return buildSnapshotRowsArg.CompositionValueTypeName switch
		{
			var status when status == GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.Percentage.Name => snapshotCompositionData.PercentagePOValue,
			var status when status == GridFieldKeys.ProductionOrderMaterialCompositionGridFieldKey.AllocatedQuantity.Name => snapshotCompositionData.AllocatedQuantityValue,
			_ => snapshotCompositionData.QuantityPerBatchValue
		};
	}
}
