/*
 * Contract for refilling the consolidated external constraint grids from an
 * ExternalMaterialConstraintCollection, with one async method each for sum, ratio and comb rows.
 */
using Bestmix.Domain.Blobs;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls.ConsolidatedExternalConstraints
{
    public interface IProductionOrderConsolidatedExternalConstraintsController
    {
        Task RepopulateSumRows(ExternalMaterialConstraintCollection rows);
        Task RepopulateRatioRows(ExternalMaterialConstraintCollection rows);
        Task RepopulateCombRows(ExternalMaterialConstraintCollection rows);
    }
}
