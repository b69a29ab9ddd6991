using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Stocklists
{
    /// <summary>
    /// Sites tab of the stocklist edit screen.
    /// </summary>
    public interface IStocklistSitesControlViewModel : IEditViewModelPart
    {
    }
}
