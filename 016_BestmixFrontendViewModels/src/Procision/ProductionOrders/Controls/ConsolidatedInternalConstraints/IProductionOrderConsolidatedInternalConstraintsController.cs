/*
 * Contract for refilling the consolidated internal constraint sum and ratio grids from an
 * InternalMaterialConstraintRowCollection, each asynchronously.
 */
using Bestmix.Domain.Dtos.Formulas;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedInternalConstraints
{
    public interface IProductionOrderConsolidatedInternalConstraintsController
    {
        Task RepopulateSumRows(InternalMaterialConstraintRowCollection rows);
        Task RepopulateRatioRows(InternalMaterialConstraintRowCollection rows);
    }
}
