/*
 * Extends the edit view-model part with two async hooks: adjusting a header form context typed to
 * ProductMaster, and refreshing packaging sets.
 */
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

public interface IProductMasterGeneralViewModel : IEditViewModelPart
{
    Task CustomizeHeaderFormContext(NorrorelFormContext<ProductMaster> formContext);
    Task RefreshPackagingSets();
}
