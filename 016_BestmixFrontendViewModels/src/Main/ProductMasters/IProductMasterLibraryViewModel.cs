using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters
{
    /// <summary>
    /// Library values tab of the product master edit screen.
    /// </summary>
    public interface IProductMasterLibraryViewModel : IEditViewModelPart
    {
    }
}
