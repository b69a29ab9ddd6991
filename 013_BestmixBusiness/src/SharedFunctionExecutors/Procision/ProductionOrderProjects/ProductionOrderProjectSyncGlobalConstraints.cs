/*
 * Brings the project's constraint collections into line with the materials and lots its production
 * orders currently use, working from the client-side shared state. When the project allows
 * multiple levels, it gathers the ingredient material typed ids from each main order's whole tree
 * and syncs the consolidated constraints. Otherwise it takes the lot ids from the orders' lot
 * constraints, keeps only lots present in the shared state, and syncs both the material
 * constraints and the lot constraints. Each sync removes constraints whose key is no longer in use
 * and adds empty ones for new keys, so surviving constraints keep their settings.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Procision;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects
{
    [ExecutesSharedFunction(nameof(ProductionOrderProjectSyncGlobalConstraints))]
    public class ProductionOrderProjectSyncGlobalConstraints : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Procision.ProductionOrderProject>
    {
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
            /* SHARED FUNCTION VALIDATE */
            Ensure.That(BusinessServices.Context is INorrorelClientContext, $"{nameof(ProductionOrderProjectSharedState)} needs to remain client side and PassThroughObject is NOT serialized over the wire");
            Ensure.NotNull(args.PassThroughObject, $"SharedFunction {nameof(ProductionOrderProjectSyncGlobalConstraints)} requires {nameof(ProductionOrderProjectSharedState)}");

            /* SHARED FUNCTION HELPERS */
            var sharedState = (ProductionOrderProjectSharedState)args.PassThroughObject;

            /* SERVER */
            // production order ids
            var mainProductionOrderIds = Entity.ProductionOrders.Select(x => x.Id).ToList();

            // AllowMultilevel selects the tree-based consolidated constraints; otherwise the
            // single-level lot-based collections are used.
            if (Entity.AllowMultilevel)
            {
                var materialTypedIdsOfProductionOrders = GetMaterialTypedIds(mainProductionOrderIds, sharedState);
                SyncConsolidatedMaterialConstraints(materialTypedIdsOfProductionOrders, sharedState, Entity.ProductionOrderConsolidatedMaterialConstraints);
            }
            else
            {
                /* Single level legacy globals */
                var lotIds = mainProductionOrderIds
                    .Select(id => sharedState.ProductionOrdersById.GetValueForKey(id))
                    .SelectMany(po => po.ProductionOrderLotConstraints)
                    .Select(lot => lot.Id)
                    .Distinct()
                    .Where(sharedState.LotsById.ContainsKey)
                    .ToList();

                // The lot ids were filtered against LotsById above, so every id looked up during
                // the material sync is present there. Example: lot constraints with ids 5, 7 and 5
                // and a LotsById holding only 5 give lotIds [5].
                SyncMaterialConstraints(lotIds, sharedState.LotsById, Entity.ProductionOrderMaterialConstraints);
                // The same lot ids feed the lot constraints directly, as typed ids of the Lot
                // type.
                SyncLotConstraints(lotIds, Entity.ProductionOrderLotConstraints);
            }

            /* SHARED FUNCTION RETURN */
            return FunctionResponse.OkTask();
        }

        /// <summary>
        /// Example: constraints for A and B with ingredients {B, C}: A is removed, B stays
        /// unchanged, and an empty constraint for C is added.
        /// </summary>
        private static void SyncConsolidatedMaterialConstraints(HashSet<NorrorelTypedId> ingredientTypedIds, ProductionOrderProjectSharedState sharedState, ConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints)
        {
            // Remove it if it's not in the principals anymore
            consolidatedMaterialConstraints.RemoveAll(constraint => !ingredientTypedIds.Contains(constraint.MaterialTypedId));
            // Taken after the removal, so only the surviving constraints count as present.
            var currentMaterialTypedIds = consolidatedMaterialConstraints.Select(x => x.MaterialTypedId).ToHashSet();

            // Add constraints for any material present in the production order tree but missing from the constraint collection
            consolidatedMaterialConstraints.AddRange(ingredientTypedIds.Except(currentMaterialTypedIds).Select(CreateEmptyConsolidatedConstraint));
        }

        private static void SyncMaterialConstraints(List<int> lotIds, Dictionary<int, Bestmix.Domain.DomainObjects.Procision.Lot> allLotsById, MaterialConstraintCollection materialConstraints)
        {
            // Several lots can link to the same material, and the set yields one constraint per
            // material. Example: lots 5 and 7 both linked to material M give the single key M.
            var materials = lotIds.Select(lotId => allLotsById.GetValueForKey(lotId).LinkedMaterialTypedId).Distinct().ToHashSet();

            // Remove it if it's not in the principals anymore
            materialConstraints.RemoveAll(constraint => !materials.Contains(constraint.MaterialTypedId));
            var currentMaterialTypedIds = materialConstraints.Select(x => x.MaterialTypedId).ToHashSet();

            // Add any new material constraint
            materialConstraints.AddRange(materials.Except(currentMaterialTypedIds).Select(CreateEmptyMaterialConstraint));
        }

        private static void SyncLotConstraints(List<int> lotIds, MaterialConstraintCollection lotConstraints)
        {
            // Lot ids are wrapped as typed ids of the Lot type so they compare equal to the
            // MaterialTypedId stored on lot constraints.
            var materials = lotIds.Select(lotId => NorrorelTypedId.Create("Lot", lotId)).ToHashSet();

            // Remove it if it's not in the principals anymore
            lotConstraints.RemoveAll(constraint => !materials.Contains(constraint.MaterialTypedId));
            var currentMaterialTypedIds = lotConstraints.Select(x => x.MaterialTypedId).ToHashSet();

            // Add any new lot constraint
            lotConstraints.AddRange(materials.Except(currentMaterialTypedIds).Select(CreateEmptyMaterialConstraint));
        }

        /// <summary>
        /// Returns the union over all main orders, so a material used under several main orders
        /// appears once.
        /// </summary>
        private static HashSet<NorrorelTypedId> GetMaterialTypedIds(IEnumerable<int> mainProductionOrderIds, ProductionOrderProjectSharedState sharedState)
        {
            var materialTypedIds = new HashSet<NorrorelTypedId>();

            var productionOrdersById = sharedState.ProductionOrdersById;
            var relatedData = sharedState.ProductionOrdersRelatedData;

            foreach (var mainPoId in mainProductionOrderIds)
            {
                var mainPo = productionOrdersById.GetValueForKey(mainPoId);
                var materialTree = relatedData.MaterialTreeByMainProductionOrderId[mainPoId];

                // The tree's included orders plus the main order itself, so the main order's own
                // materials are counted too.
                var idsOfProductionOrderInTreeForMainProductionOrder = ProductionOrderMaterialTreeHelper.GetIncludedProductionOrdersForMainProductionOrder(mainPo, sharedState)
                    .Append(mainPo);

                // Only typed ids that are ingredients are kept from each order's own materials.
                var matTypedIdsOfProductionOrder = idsOfProductionOrderInTreeForMainProductionOrder
                    .SelectMany(ProductionOrderInitializationHelper.GetOwnMaterialTypedIds)
                    .Where(materialTypedId => materialTypedId.IsIngredient())
                    .Distinct()
                    .ToHashSet();

                materialTypedIds.AddRange(matTypedIdsOfProductionOrder);
            }

            return materialTypedIds;
        }

        #region FACTORY METHODS
        /// <summary>
        /// A consolidated constraint is built from the material's domain type name and id, with its
        /// other settings left at their defaults.
        /// </summary>
        private static ConsolidatedMaterialConstraint CreateEmptyConsolidatedConstraint(NorrorelTypedId materialTypedId) => new(materialTypedId.DomainTypeName, materialTypedId.Id);
        /// <summary>
        /// New material and lot constraints start with Use set to true.
        /// </summary>
        private static MaterialConstraint CreateEmptyMaterialConstraint(NorrorelTypedId materialTypedId) => new(materialTypedId) { Use = true };
        #endregion
    }
}
