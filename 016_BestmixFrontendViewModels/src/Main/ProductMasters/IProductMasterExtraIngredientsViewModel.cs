using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    /// <summary>
    /// Extra ingredients tab of the product master edit screen.
    /// </summary>
    public interface IProductMasterExtraIngredientsViewModel : IEditViewModelPart
    {
    }
}
