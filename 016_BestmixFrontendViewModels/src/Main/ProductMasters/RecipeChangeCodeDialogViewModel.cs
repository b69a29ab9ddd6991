/*
 * Change-code dialog for recipes that checks update rights on a matching product master and its
 * linked products, and checks the new code against the domain keys of the recipe's versions.
 * Versions are copied from the parent recipe editor at construction when it has a version switch
 * state. Otherwise the list stays empty and only the edited recipe's own key is checked. After a
 * successful base confirmation, the formula's general changes are marked dirty.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Attributes;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Main.Formulas;
using NorrorelEnums = Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Main.ProductMasters;

[UseViewFromAttribute(typeof(ChangeCodeDialogViewModel<>))]
internal class RecipeChangeCodeDialogViewModel<TEntity> : ChangeCodeDialogViewModel<TEntity> where TEntity : class, IDomainObject
{
    /// <summary>
    /// The list starts empty, so ValidateUnicity falls back to the single recipe when the parent
    /// supplies no versions.
    /// </summary>
    private List<ListRecipe> _versions = new List<ListRecipe>();

    public List<ListRecipe> Versions
    {
        get => _versions;
        set
        {
            // Equals compares list references here, so assigning the same list again raises no
            // change notification.
            if (Equals(_versions, value))
            {
                return;
            }
            _versions = value;
            OnPropertyChanged(nameof(Versions));
        }
    }

    public RecipeChangeCodeDialogViewModel(INorrorelViewModel parent, NorrorelEnums.NorrorelImage overrideImage = null) : base(parent, overrideImage)
    {
        if (parent is RecipeEditViewModel recipeEditViewModel && recipeEditViewModel.RecipeVersionsSwitchState != null)
        {
            Versions = recipeEditViewModel.RecipeVersionsSwitchState.Versions;
        }
    }

    protected override async Task<bool> ValidateDataPermissions()
    {
        var listProductMasters = await ApiClient.GetListObjects<ListProductMaster>();

        // This picks the first product master whose recipe id equals this entity's id and whose
        // domain key is contained in the entity's key. With no match, no permission check runs and
        // validation passes.
        var productMaster = listProductMasters.Where(x => x.RecipeId == Entity.Id && Entity.DomainKey.Contains(x.DomainKey)).FirstOrDefault();
        if (productMaster != null)
        {
            var permissionMaster = Permissions.HasDataPermission(productMaster, EntityPermission.Update);
            if (permissionMaster)
            {
                // Update rights on the master alone are not enough. The linked products are then
                // fetched and each must also be updatable.
                var response = await ExecuteFunction(ApiFunction.GetProductsLinkedToMaster, new Product(), new FunctionArgument().WithInt(productMaster.Id));
                var data = response.Result.Json.FromJson<List<ListProduct>>();
                permissionMaster = Permissions.HasDataPermissionForAll(data, EntityPermission.Update);
            }

            if (!permissionMaster)
            {
                DialogProvider.ShowMessageBox(_parent, Bestmix.Domain.TranslateTokens.BestmixToken.ErrMsg_ProductMaster_NoUpdateRightsOnLinkedProducts, NorrorelEnums.NorrorelTranslateToken.UILabel_ChangeCode, MsgBoxButton.OK, MsgBoxImage.Info);
                return false;
            }
        }

        return true;
    }

    public override async Task<bool> Confirm()
    {
        // Confirm returns true whether or not the base confirmation succeeded. Only a successful
        // base confirmation marks the general formula changes dirty.
        if (await base.Confirm())
        {
            (Entity as Formula).ChangeManagement.FormulaChanges.MakeDirty(Domain.Enums.SingleFormulaChanges.General);
        }

        return true;
    }

    protected override async Task<bool> ValidateUnicity()
    {
        // check illegal characters.
        if (NewCode.ContainsAny(Norrorel.Framework.Constants.InvalidCodeCharacters))
        {
            // A code with an invalid character fails at once, before any server call is made.
            FieldErrors.AddError(this, nameof(NewCode), NorrorelEnums.NorrorelTranslateToken.InvalidCharacters);
            return false;
        }

        // The DomainKey of the RecipeMaster can't be used for versions and vice versa.
        var domainKeysRecipes = new List<NorrorelDomainKey>();
        // One key is built per version from the new code plus that version's site, customer and
        // version number. For example, three versions give three keys to check.
        if (Versions.Count > 0)
        {
            foreach (var version in Versions)
            {
                var domainKey = DomainKeyFactory.CreateRecipeDomainKey(NewCode, version.SiteId, version.CustomerId, version.Version);
                domainKeysRecipes.Add(domainKey);
            }
        }
        else if (Entity is Bestmix.Domain.DomainObjects.Formulas.Recipe recipe)
        {
            var domainKey = DomainKeyFactory.CreateRecipeDomainKey(NewCode, recipe.SiteId, recipe.CustomerId, recipe.Version);
            domainKeysRecipes.Add(domainKey);
        }

        // All the built keys are sent together with the entity's typed id. A non-null JSON result
        // means at least one key is already taken.
        var response = await ExecuteFunction(ApiFunction.ValidateUnicityOfDomainKeys, Entity, new FunctionArgument().WithJsonObject(domainKeysRecipes).WithTypedId(Entity.GetTypedId()));
        string dataNotUnique = response.Result.Json;
        if (dataNotUnique != null)
        {
            FieldErrors.AddError(this, nameof(NewCode), NorrorelEnums.NorrorelTranslateToken.NotUnique);
            DialogProvider.ShowMessageBox(_parent, Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.MsgBox_CodeNotUnique, Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.UILabel_ChangeCode, Norrorel.Framework.Frontend.Enums.MsgBoxButton.OK, Norrorel.Framework.Frontend.Enums.MsgBoxImage.Info);
            return false;
        }

        // Clears every field error, including any left by an earlier failed attempt, once the code
        // passes both checks.
        FieldErrors.Clear();
        return true;
    }
}
