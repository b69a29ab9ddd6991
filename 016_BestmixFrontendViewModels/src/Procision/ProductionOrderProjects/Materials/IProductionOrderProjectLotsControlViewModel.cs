/*
 * Lots control hooks for after a solution change and for a sync state change, both asynchronous.
 */
namespace Bestmix.Frontend.ViewModels.Procision.ProductionOrderProjects.Materials;

public interface IProductionOrderProjectLotsControlViewModel
{
    Task OnAfterSolutionChanged();
    Task SyncStateChanged(bool synced);
}
