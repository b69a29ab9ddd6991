/*
 * Hands event handlers the newly selected production order row, fixed at construction.
 */
using System;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business
{
    public class SelectedProductionOrderChangedEventArgs : EventArgs
    {
        public SelectedProductionOrderChangedEventArgs(ProductionOrderProjectProductionOrderRow productionOrderRow)
        {
            // Stored as given, with no null check.
            ProductionOrderRow = productionOrderRow;
        }

        public ProductionOrderProjectProductionOrderRow ProductionOrderRow { get; }
    }
}
