using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.Stocklists
{
    /// <summary>
    /// Stock tab of the stocklist edit screen.
    /// </summary>
    public interface IStocklistStockControlViewModel : IEditViewModelPart
    {
    }
}
