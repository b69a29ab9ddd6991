/*
 * Contract for the controller that drives production orders inside a production order project,
 * extending composition control and composition sync. It adds shared-state setup, optimization
 * with a status event, approval, saving, overview rows, main production order handling,
 * composition and lot rows, nutrient selection tables, analysis rows, prices and related data. The
 * interface cannot enforce call order; callers sequence steps such as ensuring data, optimizing
 * and then syncing participating ids.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.FunctionArguments.ProductionOrders;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.ProductionOrders;

/// <summary>
/// Inherits EnsureSyncedCompositionState next to its own SyncCompositionState; both take a main
/// production order id.
/// </summary>
public interface IProductionOrderProjectProductionOrdersController : IProductionOrderCompositionController, ICanSyncCompositionState
{
    Task InitializeSharedState();
    Task<List<ProductionOrderApplyConstraintsFromProductResult>> EnsureDataForOptimize();
    Task SyncAfterOptimize(List<int> participatingProductionOrderIds);

    Task<ProductionOrder> EnsureInitializedProductionOrder(int productionOrderId);
    Task SyncCompositionState(int mainProductionOrderId);

    Task<Product> GetProductLinkedToProductionOrder(int productionOrderId);

    /// <summary>
    /// Takes the production rules, a SubOptimal setting and flags for first-time optimizing,
    /// ignoring rules, ignoring combination constraints and optimizing one by one.
    /// </summary>
    Task<ProductionOrderProjectOptimizeResult> Optimize(bool firstTimeOptimize, List<ProductionRule> productionRules, SubOptimal subOptimal, bool ignoredProductionRules, bool ignoreCombinationConstraints, bool oneByOne);

    event EventHandler<OptimizationStatusChangedEventArgs> OptimizationStatusChanged;

    Task<FunctionResponse> ExecuteEquation();

    Task SetOptimizationStatusForProductionOrders(ProductionOrderProjectOptimizeResult projectOptimizeResult);

    Task<RulesAndSettingsForProductionLine> GetRulesAndSettingsForProductionLine(ProductionOrderProject entity);

    /// <summary>
    /// The approve flag is the only input, and a project approval result comes back.
    /// </summary>
    Task<ProductionOrderProjectApprovalResult> HandleApproval(bool approve);

    Task SaveProductionOrders(List<int> productionOrderIdsWithChanges);

    Task<ProductionOrderProjectProductionOrderRowCollection> BuildProductionOrderOverviewRows();

    /// <summary>
    /// Takes existing overview rows and returns a collection, whereas
    /// BuildProductionOrderOverviewRows starts from no rows.
    /// </summary>
    Task<ProductionOrderProjectProductionOrderRowCollection> UpdateProductionOrderOverviewRows(ProductionOrderProjectProductionOrderRowCollection overviewRows);

    /// <summary>
    /// Selection and add-or-remove each pair a notifying method with its own event.
    /// </summary>
    void OnSelectedProductionOrderChanged(ProductionOrderProjectProductionOrderRow row);
    event EventHandler<SelectedProductionOrderChangedEventArgs> SelectedProductionOrderChanged;

    void OnProductionOrderAddedOrRemoved();
    event EventHandler ProductionOrderAddedOrRemoved;

    Task UpdateUseMainProductionOrder(int productionOrderId, bool use);

    /// <summary>
    /// Composition rows, lot rows for one parent production order and node, and missing-price
    /// updates to lot rows all take the main production order as context.
    /// </summary>
    Task<ProductionOrderBuildCompositionRowsResult> BuildCompositionRows(ProductionOrder mainProductionOrder);

    Task<ProductionOrderBuildLotRowsForParentProductionOrderResult> BuildLotRowsForParentProductionOrder(ProductionOrder mainProductionOrder, int parentProductionOrderId, int parentNodeId);

    Task<ProductionOrderLotCompositionRowCollection> UpdateLotRowsWithMissingPrices(ProductionOrder mainProductionOrder, ProductionOrderLotCompositionRowCollection compositionLotRows);

    Task EnsureAnalysisForProductionOrder(int productionOrderId);
    /// <summary>
    /// These share signatures with the nutrients controller contract: mandatory-table flag,
    /// possible tables, table selection and constraint edits.
    /// </summary>
    bool GetTemplateMandatoryNST();
    NutrientSelectionTableSelectionValueCollection GetPossibleNutrientSelectionTables();
    Task OnNutrientSelectionTableSelected(ListNutrientSelectionTable nutrientSelectionTable);

    Task<ProductionOrderAnalysisRowCollection> BuildAnalysisRows(int productionOrderId);
    Task OnNutrientConstraintValueEdited(ProductionOrderSetNutrientValueArg nutrientArg);
    List<int> GetAllSequencedNutrientSequenceIds();
    NutrientSelectionTable GetNutrientSelectionTable(int id);


    Task<ProductionOrderPrices> CalculatePricesForProductionOrder(int productionOrderId);
    Task<ProductionOrderProjectGetRelatedDataForProductionOrderResult> GetRelatedDataForProductionOrder(int productionOrderId);

    event EventHandler<ProductionOrderOverviewRowsRefreshedEventArgs> ProductionOrdersOverviewRowsRefreshed;

    /// <summary>
    /// These event argument types are qualified with CommonEventArgs.Projects to pick them by
    /// namespace.
    /// </summary>
    event EventHandler<CommonEventArgs.Projects.NutrientSelectionTableSelectedEventArgs> NutrientSelectionTableSelected;
    event EventHandler<CommonEventArgs.Projects.NutrientValueChangedEventArgs> NutrientConstraintValueEdited;
    event EventHandler<MainProductionOrderChangedEventArgs> MainProductionOrderChanged;
}
