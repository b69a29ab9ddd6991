using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Business.Helpers.Procision.ProductionOrders;

/// <summary>
/// Builds and caches, per material typed id, which participating main production orders use the
/// material directly and which include orders bring it in.
/// </summary>
public sealed class ProcisionMaterialsHelper
{
	private readonly ProductionOrderProjectSharedState _sharedState;

	public ProcisionMaterialsHelper(ProductionOrderProjectSharedState sharedState)
	{
		_sharedState = sharedState;
	}

	public Dictionary<NorrorelTypedId, ProcisionMaterial> GetMaterialsByMaterialTypedId()
	{
		return GetMaterialsByMaterialTypedId(_sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds);
	}

	public Dictionary<NorrorelTypedId, ProcisionMaterial> GetMaterialsByMaterialTypedId(IEnumerable<int> mainProductionOrderIds)
	{
		// The cache is rebuilt only while RecalculateMaterials is set; otherwise the stored
		// dictionary is returned as is, whatever ids are passed.
		if (_sharedState.MaterialsCache.RecalculateMaterials)
		{
			RefreshMaterials(mainProductionOrderIds);
			_sharedState.MaterialsCache.RecalculateMaterials = false;
		}
		return _sharedState.MaterialsCache.ProcisionMaterialByTypedId;
	}

	/// <summary>
	/// Entries are added to the existing cache and never cleared here, so sets and maps on an
	/// existing material keep what they held before.
	/// </summary>
	private void RefreshMaterials(IEnumerable<int> mainProductionOrderIds)
	{
		var participatingProductionOrderIds = _sharedState.ProductionOrderProjectRelatedData.ParticiptatingProductionOrderIds;
		// Ids with no loaded production order are dropped, and the set removes duplicates so no
		// main order is walked twice.
		var shownMainProductionOrderIds = mainProductionOrderIds.Where(_sharedState.ProductionOrdersById.ContainsKey).ToHashSet();
		var productsById = _sharedState.ProductsById;
		var ingredientsById = _sharedState.ProcisionFormulaCache.IngredientsById;
		var productionOrdersById = _sharedState.ProductionOrdersById;
		var productionOrdersRelatedData = _sharedState.ProductionOrdersRelatedData;
		foreach (var mainProductionOrderId in shownMainProductionOrderIds)
		{
			var mainProductionOrder = productionOrdersById.GetValueForKey(mainProductionOrderId);
			var materialTree = productionOrdersRelatedData.MaterialTreeByMainProductionOrderId[mainProductionOrderId];
			var materialsByTypedId = ProductionOrderInitializationHelper.GetMaterialsByTypedId(
				ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(mainProductionOrder, _sharedState)
					.Append(mainProductionOrder)
					.SelectMany(ProductionOrderInitializationHelper.GetOwnMaterialTypedIds).ToHashSet(),
				ingredientsById,
				productsById,
				productionOrdersById);
			var ownProductionOrderIsMain = false;
			ProductionOrder ownProductionOrder = null;
			// int.MinValue cannot match any parent node id, so the own production order is always
			// looked up for the first node.
			var materialNodesWithoutRootForOwnProductionOrderWereLookedUpPreviouslyForParentNodeId = int.MinValue;
			// Only include those materials which are in the selected materialTreeNodes
			foreach (var materialTreeNode in materialTree.TreeNodesWithoutRoot)
			{
				//An optimization to skip the check every time we look at a materialTreeNode from the same tree. Because then the ownProductionOrder will be the same.
				if (materialTreeNode.ParentNodeId != materialNodesWithoutRootForOwnProductionOrderWereLookedUpPreviouslyForParentNodeId)
				{
					// Parent node id 0 marks a material that sits directly under the main
					// production order.
					ownProductionOrderIsMain = materialTreeNode.ParentNodeId == 0;
					ownProductionOrder = ownProductionOrderIsMain ? mainProductionOrder : ProductionOrderMaterialTreeHelper.GetProductionOrderForNodeId(materialTreeNode.ParentNodeId, materialTree, productionOrdersById);
					materialNodesWithoutRootForOwnProductionOrderWereLookedUpPreviouslyForParentNodeId = materialTreeNode.ParentNodeId;
				}
				var materialNodeId = materialTreeNode.NodeId;
				var materialTypedId = materialTree.GetTypedIdForNodeId(materialNodeId, false);
				// Every node in the tree must be among the own materials of the main order and its
				// included orders; anything else throws below.
				if (materialsByTypedId.ContainsKey(materialTypedId))
				{
					if (!_sharedState.MaterialsCache.ProcisionMaterialByTypedId.TryGetValue(materialTypedId, out var procisionMaterial))
					{
						procisionMaterial = new(materialTypedId);
						_sharedState.MaterialsCache.ProcisionMaterialByTypedId.Add(materialTypedId, procisionMaterial);
					}
					// Set ParticipatingMainProductionOrderIds and ParticipatingMainProductionOrderIdByIncludeId by looking at all the material trees.
					if (participatingProductionOrderIds.Contains(mainProductionOrder.Id))
					{
						// A material directly under the main order is recorded by main id; one
						// under an included order is keyed by that include's id.
						if (ownProductionOrderIsMain)
						{
							//It went immediately into the mainProductionOrder (appart from the Product). That is the only participating production order supported within this main production order line.
							procisionMaterial.ParticipatingMainProductionOrderIds.Add(mainProductionOrder.Id);
						}
						else
						{
							// Add throws if this include id is already present on the material.
							procisionMaterial.ParticipatingMainProductionOrderIdByIncludeId.Add(ownProductionOrder.Id, mainProductionOrder.Id);
						}
					}
				}
				else
				{
					// There is a material in the material tree node that is not in the procision material so something went horribly wrong.
					throw new KeyNotFoundException($"{materialTypedId.DomainTypeName} with Id {materialTypedId.Id}");
				}
			}
		}
	}
}
