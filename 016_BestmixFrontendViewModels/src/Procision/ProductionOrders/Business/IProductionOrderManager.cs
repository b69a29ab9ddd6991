/*
 * Declares the asynchronous contract for managing one production order's composition. It covers
 * rebuilding the material tree and lots, adding and removing ingredients, building composition,
 * consolidated, lot and analysis rows, calculating prices, optimizing, running equations and
 * saving. Every method returns a Task, so callers await each step. Analysis and price changes are
 * also announced through the AnalysisChanged and PricesChanged events.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business
{
    public interface IProductionOrderManager : ICanSyncCompositionState
    {
        Task RebuildMaterialTree();
        /// <summary>
        /// Returns a bool, and saveAfterSync lets the caller choose whether the result is also
        /// saved.
        /// </summary>
        Task<bool> ReinitializeLots(bool saveAfterSync);

        /// <summary>
        /// Ingredients are passed by id, and the default constraint type is passed by name rather
        /// than by id.
        /// </summary>
        Task AddIngredients(List<int> ingredientIds, string defaultConstraintTypeName);
        Task SyncDataForAddedIngredients(List<int> ingredientIds);
        Task RemoveIngredients(List<int> ingredientIds);

        Task SyncCompositionState();

        Task<ProductionOrderBuildCompositionRowsResult> BuildCompositionRows(ProductionOrder productionOrder);
        Task<ProductionOrderBuildConsolidatedCompositionRowsResult> BuildConsolidatedCompositionRows(ProductionOrder productionOrder);
        /// <summary>
        /// Unlike the other Build methods, this one takes ids rather than a ProductionOrder: the
        /// parent order id plus a node id.
        /// </summary>
        Task<ProductionOrderBuildLotRowsForParentProductionOrderResult> BuildLotRowsForParentProductionOrder(int parentProductionOrderId, int parentNodeId);
        Task<ProductionOrderAnalysisRowCollection> BuildAnalysisRows(ProductionOrder productionOrder);
        event EventHandler<EventArgs> AnalysisChanged;

        Task<ProductionOrderPrices> CalculatePrices(ProductionOrder productionOrder);
        Task<ProductionOrderLotCompositionRowCollection> UpdateLotRowsWithMissingPrices(ProductionOrderLotCompositionRowCollection compositionLotRows);
        event EventHandler<PricesChangedEventArgs> PricesChanged;

        Task SetReasonForChange();
        /// <summary>
        /// ignoreCombinationConstraints defaults to false, so combination constraints stay in
        /// effect unless a caller passes true.
        /// </summary>
        Task<ProductionOrderOptimizeResult> Optimize(
            List<ProductionRule> productionRules,
            SubOptimal subOptimal,
            List<FormulaNoRelaxConstraint> formulaNoRelaxConstraints,
            bool ignoredProductionRules,
            bool ignoreCombinationConstraints = false);

        /// <summary>
        /// productionLineId is nullable, so a call may be made without a production line.
        /// </summary>
        Task<RulesAndSettingsForProductionLine> GetRulesAndSettingsForProductionLine(int? productionLineId);

        Task<ExtraMaterialsResult> AddRejectedMaterials(
            int productId,
            bool useProductCompositionAsConstraints);

        /// <summary>
        /// The order id is required and the equation id may be null.
        /// </summary>
        Task<FunctionResponse> ExecuteEquation(int productionOrderId, int? equationId);

        Task<ProductionOrderSaveEntityResult> SaveProductionOrder(
            ProductionOrder productionOrder);
    }
}
