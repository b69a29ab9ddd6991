/*
 * Extends the snapshot comparison tab contract with a change of composition value type. The type
 * is passed by name and published through OnCompositionValueTypeChanged.
 */
using Norrorel.Framework.ListObjects;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Business;
using System;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.SnapshotComparison
{
    public interface IProductionOrderSnapshotComparisonCompositionTabViewModelBase : IProductionOrderSnapshotComparisonTabViewModel
    {
        Task CompositionValueTypeChanged(string compositionValueTypeName);

        event EventHandler<ProductionOrderSnapshotCompositionValueTypedChangedEventArgs> OnCompositionValueTypeChanged;
    }
}
