/*
 * Contract for telling the internal constraints control, asynchronously, that the composition was
 * synced or that the product changed.
 */
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrders.Controls
{
    public interface IProductionOrderInternalConstraintsControlViewModel
    {
        Task OnSyncComposition();
        Task OnProductChanged();
    }
}
