/*
 * Dialog form of the product editor that opens one known product by its id. The id is stored at
 * construction, along with the window size setting. The product is loaded only after the base view
 * has finished loading.
 */
using Norrorel.Framework;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using Bestmix.Frontend.ViewModels.Main.Products;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

[UseViewFromAttribute(typeof(FormulaEditViewModel<>))]
public class EditLinkedProductDialogViewModel : ProductEditViewModel, IHasWindowUserSetting
{
    private readonly int _productId;

    public override NorrorelEnums.NorrorelTranslateToken DisplayToken => (Entity as Norrorel.Framework.DomainObjects.DomainObject)?.DisplayToken;

    public EditLinkedProductDialogViewModel(int productId, FormulaOpenedFrom openedFrom, ITabManager tabManager) : base(openedFrom, tabManager)
    {
        _productId = productId;

        // Window settings are stored under a key specific to this linked-product dialog and
        // default to 800 by 600 when none exist yet.
        WindowUserSetting = UserSettingsService.Controls.GetOrCreateUserSettingForWindow(Domain.NorrorelEnums.UserSettingKey.ProductMaster_Edit_LinkedProduct, 800, 600);
    }

    public override async Task OnViewLoaded()
    {
        await base.OnViewLoaded();
        // This runs after the base load so the editor is set up before the stored product is
        // opened into it.
        await OpenEntity(_productId);
    }
}
