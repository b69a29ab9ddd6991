using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    /// <summary>
    /// Products tab of the product master edit screen.
    /// </summary>
    public interface IProductMasterProductsViewModel : IEditViewModelPart
    {
    }
}
