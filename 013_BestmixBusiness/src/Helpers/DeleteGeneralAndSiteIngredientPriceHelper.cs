/*
 * Decides whether a price entry may be deleted when the item that owns it, a formula or a recipe
 * multiblend, belongs to a customer. Deletion is allowed unless the price is for an ingredient,
 * the owner has a customer, and neither the ingredient nor the pricelist is customer-specific. In
 * that case a site or general price needs a function permission: recipes and multiblends use the
 * recipe permission, rations the ration permission. A value of -1 stands for "no site" and "no
 * customer".
 */
using Norrorel.Framework.Security;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;

namespace Bestmix.Business.Helpers;

public class DeleteGeneralAndSiteIngredientPriceHelper
{
    private readonly PriceData _priceToDelete;
    private readonly PermissionSet _permissions;

    private bool _isIngredient
        => _priceToDelete.MaterialTypedId?.DomainTypeName == BestmixDomainType.Ingredient.Name;

    private bool _isIngredientCustomerSpecific
        => _priceToDelete.IsCustomerIngredient;

    private bool _isPricelistCustomerSpecific
        => _priceToDelete.IsCustomerIngredientPricelist;

    private bool _isIngredientPriceSite
        => _priceToDelete.IngredientPriceSiteId != -1;

    /// <summary>
    /// A price with a customer id but no site is neither general nor site, so the permission checks
    /// below do not apply to it and deletion is allowed.
    /// </summary>
    private bool _isIngredientPriceGeneral
        => _priceToDelete.IngredientPriceSiteId == -1 && _priceToDelete.IngredientPriceCustomerId == -1;

    private bool _hasRecipePriceUpdatePermission
        => _permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_UpdateGeneralAndSitePricesForCustomerItems, false);

    private bool _hasRationPriceUpdatePermission
        => _permissions.HasFunctionPermission(BestmixFunctionPermission.RationFunction_UpdateGeneralAndSitePricesForCustomerItems, false);

    public DeleteGeneralAndSiteIngredientPriceHelper(PriceData priceToDelete, PermissionSet permissions)
    {
        _priceToDelete = priceToDelete;
        _permissions = permissions;
    }

    /// <summary>
    /// Owners that are neither a Formula nor a RecipeMultiblend put no limit on deletion.
    /// </summary>
    public bool CanDeletePrice(IHasCustomer hasCustomer)
    {
        if (hasCustomer is Formula formula)
        {
            return CanDeletePrice(formula);
        }
        if (hasCustomer is RecipeMultiblend recipeMultiblend)
        {
            return CanDeletePrice(recipeMultiblend);
        }
        return true;
    }

    private bool CanDeletePrice(Formula formula)
    {
        bool hasRecipe = formula is Recipe;
        bool hasRation = formula is Ration;
        // Example: a Recipe with CustomerId 12 and a general ingredient price (site and customer
        // both -1) returns the recipe update permission; with CustomerId -1 it returns true at
        // once.
        bool isCustomerFormula = formula.CustomerId != -1;

        if (!_isIngredient || !isCustomerFormula || _isPricelistCustomerSpecific || _isIngredientCustomerSpecific)
        {
            return true;
        }

        if (_isIngredientPriceSite || _isIngredientPriceGeneral)
        {
            if (hasRecipe)
            {
                return _hasRecipePriceUpdatePermission;
            }
            // A Formula that is neither a Recipe nor a Ration falls through to true.
            if (hasRation)
            {
                return _hasRationPriceUpdatePermission;
            }
        }

        return true;
    }

    private bool CanDeletePrice(RecipeMultiblend recipeMultiblend)
    {

        bool isCustomerMultiblend = recipeMultiblend.CustomerId != -1;

        if (!_isIngredient || !isCustomerMultiblend || _isPricelistCustomerSpecific || _isIngredientCustomerSpecific)
        {
            return true;
        }

        if (_isIngredientPriceSite || _isIngredientPriceGeneral)
        {
            // Multiblends have no ration variant, so only the recipe permission is consulted.
            return _hasRecipePriceUpdatePermission;
        }

        return true;
    }
}
