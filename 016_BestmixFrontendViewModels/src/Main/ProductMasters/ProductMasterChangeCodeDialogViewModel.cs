/*
 * Change-code dialog for a product master that lets the change go ahead only if the user may
 * update every product linked to that master. The linked products are fetched through a server
 * function keyed by the entity's id. If any update right is missing, a message box tells the user
 * and validation returns false.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

[UseViewFromAttribute(typeof(ChangeCodeDialogViewModel<>))]
internal class ProductMasterChangeCodeDialogViewModel<TEntity> : ChangeCodeDialogViewModel<TEntity> where TEntity : class, IDomainObject
{
    public ProductMasterChangeCodeDialogViewModel(INorrorelViewModel parent, NorrorelEnums.NorrorelImage overrideImage = null) : base(parent, overrideImage)
    {
    }

    protected override async Task<bool> ValidateDataPermissions()
    {
        // Get all products linked to this ProductMaster
        var response = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(Entity.Id));
        // The function returns its result as JSON, which is deserialized into the linked product
        // list that the permission check needs.
        var data = response.Result.Json.FromJson<List<ListProduct>>();
        if (!Permissions.HasDataPermissionForAll(data, EntityPermission.Update))
        {
            // ErrMsg_ProductMaster_NoUpdateRightsOnLinkedProducts
            DialogProvider.ShowMessageBox(_parent, Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_ProductMaster_NoUpdateRightsOnLinkedProducts, NorrorelEnums.NorrorelTranslateToken.UILabel_ChangeCode, MsgBoxButton.OK, MsgBoxImage.Info);
            // Returning false stops the code change, and the message box has already told the user
            // why.
            return false;
        }

        return true;
    }
}
