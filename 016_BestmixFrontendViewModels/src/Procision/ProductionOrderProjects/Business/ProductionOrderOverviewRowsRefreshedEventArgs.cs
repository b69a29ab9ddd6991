/*
 * Reports two approval flags for a project's production orders, raised once the overview rows are
 * refreshed; both are fixed at construction.
 */
using System;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Business
{
    public class ProductionOrderOverviewRowsRefreshedEventArgs : EventArgs
    {
        public ProductionOrderOverviewRowsRefreshedEventArgs(bool allProductionOrdersInProjectAreApproved, bool allProductionOrdersInProjectAreUnapproved)
        {
            // The flags are stored independently and never checked against each other, so the
            // constructor accepts any combination.
            AllProductionOrdersInProjectAreApproved = allProductionOrdersInProjectAreApproved;
            AllProductionOrdersInProjectAreUnapproved = allProductionOrdersInProjectAreUnapproved;
        }

        public bool AllProductionOrdersInProjectAreApproved { get; }
        public bool AllProductionOrdersInProjectAreUnapproved { get; }
    }
}
