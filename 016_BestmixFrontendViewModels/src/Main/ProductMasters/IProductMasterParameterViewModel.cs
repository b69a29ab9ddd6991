/*
 * Extends the edit view-model part with one async parameter refresh.
 */
using Norrorel.Framework.Frontend.Interfaces.ViewModels;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

public interface IProductMasterParameterViewModel : IEditViewModelPart
{
    Task RefreshParameters();
}
