/*
 * Loads the consolidated internal-constraint rows of a production order from a shared function and
 * prepares them for display. Each Repopulate method reads the composition unit description and
 * runs its shared function with the order. It then clears the caller's collection and, on success,
 * refills it from the returned JSON, attaching display settings and lookups to every row. The two
 * methods differ only in which shared function they call, and the tab view models each call one of
 * them.
 */
using Bestmix.Domain.Dtos.Formulas;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SharedState;
using System.Linq;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedInternalConstraints;

public sealed class ProductionOrderConsolidatedInternalConstraintsController(
    ProductionOrder productionOrder,
    IProductionOrderStateHelper viewModelStateHelper,
    WorkingDataSet workingDataSet,
    int compositionDecimals
) : IProductionOrderConsolidatedInternalConstraintsController
{
    private readonly IProductionOrderStateHelper _viewModelStateHelper = viewModelStateHelper;

    public ProductionOrder Entity { get; set; } = productionOrder;

    public WorkingDataSet WorkingDataSet { get; private set; } = workingDataSet;
    /// <summary>
    /// Applied as the decimal count of every repopulated row; the tab view models also use it for
    /// their numeric grid columns.
    /// </summary>
    public int CompositionDecimals { get; private set; } = compositionDecimals;

    public async Task RepopulateSumRows(InternalMaterialConstraintRowCollection rowsToRepopulate)
    {
        // Null when the working data set has no unit system or that system has no composition
        // unit; every row then gets a null unit description.
        var unitDescription = WorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription;

        var response = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderGetConsolidatedInternalConstraintsSum, Entity);

        // Cleared before the success check, so a failed call leaves the collection empty rather
        // than keeping the previous rows.
        rowsToRepopulate.Clear();

        if (response.Success)
        {
            var rowsFromJson = response.Result.Json.FromJson<InternalMaterialConstraintRowCollection>();

            // Built once and shared by every row, keyed by DomainKey; a duplicate key among the
            // order's constraints makes ToDictionary throw.
            var internalMainConstraintsDic = Entity.ProductionOrderInternalMaterialConstraints.ToDictionary(x => x.DomainKey);

            rowsToRepopulate.AddRange(rowsFromJson);

            rowsToRepopulate.ForEach(
                row =>
                {
                    row.NumberOfDecimals = CompositionDecimals;
                    row.CompositionWeightUnitDescription = unitDescription;
                    row.InternalMaterialConstraintsDic = internalMainConstraintsDic;
                    // Per-row lookup of that row's own visual values by DomainKey; like the shared
                    // lookup, it throws on duplicate keys.
                    row.VisualValuesDic = row.VisualValues.ToDictionary(x => x.DomainKey);
                }
            );
        }
    }

    public async Task RepopulateRatioRows(InternalMaterialConstraintRowCollection rowsToRepopulate)
    {
        var unitDescription = WorkingDataSet.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription;

        // Same steps as RepopulateSumRows, so changes to one usually belong in both; only the
        // shared function differs.
        var response = await _viewModelStateHelper.ExecuteFunctionPassingSharedState(SharedFunction.ProductionOrderGetConsolidatedInternalConstraintsRatio, Entity);

        rowsToRepopulate.Clear();

        if (response.Success)
        {
            var rowsFromJson = response.Result.Json.FromJson<InternalMaterialConstraintRowCollection>();

            var internalMainConstraintsDic = Entity.ProductionOrderInternalMaterialConstraints.ToDictionary(x => x.DomainKey);

            rowsToRepopulate.AddRange(rowsFromJson);

            rowsToRepopulate.ForEach(
                row =>
                {
                    row.NumberOfDecimals = CompositionDecimals;
                    row.CompositionWeightUnitDescription = unitDescription;
                    row.InternalMaterialConstraintsDic = internalMainConstraintsDic;
                    row.VisualValuesDic = row.VisualValues.ToDictionary(x => x.DomainKey);
                }
            );
        }
    }
}
