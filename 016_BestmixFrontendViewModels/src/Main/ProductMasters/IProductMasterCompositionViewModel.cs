using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    /// <summary>
    /// Composition tab of the product master edit screen.
    /// </summary>
    public interface IProductMasterCompositionViewModel : IEditViewModelPart
    {
    }
}
