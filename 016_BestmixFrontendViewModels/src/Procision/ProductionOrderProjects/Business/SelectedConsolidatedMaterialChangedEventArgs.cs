/*
 * Hands event handlers the newly selected consolidated materials row as a read-only value set at
 * construction.
 */
using System;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business
{
    public class SelectedConsolidatedMaterialChangedEventArgs : EventArgs
    {
        public SelectedConsolidatedMaterialChangedEventArgs(ProductionOrderProjectConsolidatedMaterialsOverviewRow consolidatedMaterialRow)
        {
            // The row is stored without a null check, so handlers may receive null.
            ConsolidatedMaterialRow = consolidatedMaterialRow;
        }

        public ProductionOrderProjectConsolidatedMaterialsOverviewRow ConsolidatedMaterialRow { get; }
    }
}
