/*
 * Holds the production order, its state helper, the working data set and the composition decimal
 * count that the consolidated constraint tabs share. Each Repopulate method asks the state helper
 * to run one shared function with the order, clears the caller's collection, and refills it from
 * the JSON result only when the call succeeded. The three methods differ only in which shared
 * function they run: sum, ratio or combination.
 */
using System.Threading.Tasks;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedExternalConstraints;

public sealed class ProductionOrderConsolidatedExternalConstraintsController : IProductionOrderConsolidatedExternalConstraintsController
{
    /// <summary>
    /// Runs the shared functions with the order's shared state. It is used by all three Repopulate
    /// methods.
    /// </summary>
    private readonly IProductionOrderStateHelper _viewModelStateHelper;
    
    public ProductionOrderConsolidatedExternalConstraintsController(ProductionOrder productionOrder, IProductionOrderStateHelper viewModelStateHelper, WorkingDataSet workingDataSet, int compositionDecimals)
    {
        Entity = productionOrder;
        _viewModelStateHelper = viewModelStateHelper;
        WorkingDataSet = workingDataSet;
        CompositionDecimals = compositionDecimals;
    }
    
    /// <summary>
    /// The setter is public, and the combination tab adds and removes constraints directly in this
    /// order's constraint list.
    /// </summary>
    public ProductionOrder Entity { get; set; }
    public WorkingDataSet WorkingDataSet { get; private set; }
    /// <summary>
    /// The ratio tab uses this as the number of decimals in its numeric columns.
    /// </summary>
    public int CompositionDecimals { get; private set; }
    
    public async Task RepopulateSumRows(ExternalMaterialConstraintCollection rowsToRepopulate)
    {
        // The order is passed together with the shared state, so the result reflects the order's
        // current in-memory constraints.
        var response = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderGetConsolidatedExternalConstraintsSum, Entity);

        // The clear happens before the success check, so on failure the caller ends up with an
        // empty collection rather than stale rows.
        rowsToRepopulate.Clear();
            
        if (response.Success)
        {
            // The result carries the collection as JSON, and it is deserialised into new objects
            // before being appended.
            var collection = response.Result.Json.FromJson<ExternalMaterialConstraintCollection>();
            rowsToRepopulate.AddRange(collection);
        }   
    }

    public async Task RepopulateRatioRows(ExternalMaterialConstraintCollection rowsToRepopulate)
    {
        var response = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderGetConsolidatedExternalConstraintsRatio, Entity);

        rowsToRepopulate.Clear();
            
        if (response.Success)
        {
            var collection = response.Result.Json.FromJson<ExternalMaterialConstraintCollection>();
            rowsToRepopulate.AddRange(collection);
        }
    }

    public async Task RepopulateCombRows(ExternalMaterialConstraintCollection rowsToRepopulate)
    {
        var response = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderGetConsolidatedExternalConstraintsComb, Entity);

        rowsToRepopulate.Clear();
            
        if (response.Success)
        {
            var collection = response.Result.Json.FromJson<ExternalMaterialConstraintCollection>();
            rowsToRepopulate.AddRange(collection);
        }   
    }
}
