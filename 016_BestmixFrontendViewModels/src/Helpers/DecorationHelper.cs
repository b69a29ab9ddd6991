/*
 * Builds grid cell decorations, which are lists of icons with tooltips. One public method wraps a
 * single image. Two overloads of MaterialPriceDecorator turn two price-decoration interfaces into
 * one flat argument list for a shared private method. That method adds icons only for cells
 * holding a double, and it appends them in a fixed order: default-price, then overlay, then
 * discount. Each call returns a new decoration, and a null input gives one with no icons.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Helpers;

public static class DecorationHelper
{
    /// <summary>
    /// Returns an empty decoration when image is null; otherwise it holds one icon carrying the
    /// tooltip, which may itself be null.
    /// </summary>
    public static NorrorelGridCellDecoration ValueDecoratingCode( NorrorelImage image, NorrorelTranslateToken? tooltip = null)
    {
        var cellDecoration = new NorrorelGridCellDecoration();
        if (image != null)
        {
            cellDecoration.Icons.Add(new NorrorelGridIcon(image, tooltip));
        }
        return cellDecoration;
    }

    /// <summary>
    /// Overload for IHasMaterialPriceDecoration: the site and customer names come from
    /// DescriptionOrNoDescription on the related objects, or are null when those objects are null,
    /// and the discount flag is read from the value.
    /// </summary>
    public static NorrorelGridCellDecoration MaterialPriceDecorator(string? customerDescription, IHasMaterialPriceDecoration? materialPriceValue, object cellValue)
    {
        var cellDecoration = new NorrorelGridCellDecoration();
        if (materialPriceValue != null)
        {
            HydrateMaterialPriceDecoration(cellDecoration, materialPriceValue.IngredientPriceSiteId, materialPriceValue.IngredientPriceCustomerId, materialPriceValue.IngredientPriceSite?.DescriptionOrNoDescription, materialPriceValue.IngredientPriceCustomer?.DescriptionOrNoDescription, materialPriceValue.IsPriceOverlay, materialPriceValue.IsIngredient, materialPriceValue.IsProduct, customerDescription, materialPriceValue.IsRecipeBase, materialPriceValue.IsDiscountApplied, cellValue, materialPriceValue.IsPriceDefault);
        }
        return cellDecoration;
    }

    /// <summary>
    /// Overload for the multiblend interface: site and customer are passed through as they are, and
    /// the discount flag is always false, so this path never adds the discount icon.
    /// </summary>
    public static NorrorelGridCellDecoration MaterialPriceDecorator(string? customerDescription, IHasMultiblendMaterialPriceDecoration? materialPriceValue, object cellValue)
    {
        var cellDecoration = new NorrorelGridCellDecoration();
        if (materialPriceValue != null)
        {
            HydrateMaterialPriceDecoration(cellDecoration, materialPriceValue.IngredientPriceSiteId, materialPriceValue.IngredientPriceCustomerId, materialPriceValue.IngredientPriceSite, materialPriceValue.IngredientPriceCustomer, materialPriceValue.IsPriceOverlay, materialPriceValue.IsIngredient, materialPriceValue.IsProduct, customerDescription, materialPriceValue.IsRecipeBase, false, cellValue, materialPriceValue.IsPriceDefault);
        }
        return cellDecoration;
    }

    /// <summary>
    /// Adds nothing unless cellValue is a boxed double, so an int or decimal cell gets no icons. A
    /// site or customer id of null or -1 counts as absent. For an ingredient overlay with site id 5
    /// and customer id 7, only the site icon is added, because the site branch is checked first. If
    /// a discount is also applied, the result is Site then Discount.
    /// </summary>
    private static void HydrateMaterialPriceDecoration(NorrorelGridCellDecoration cellDecoration, int? ingredientPriceSiteId, int? ingredientPriceCustomerId, string ingredientPriceSite, string ingredientPriceCustomer, bool isPriceOverlay, bool isIngredient, bool isProduct, string customerDescription, bool isRecipeBase, bool isDiscountApplied, object cellValue, bool isDefaultPriceSelected = false)
    {
        if (cellValue is double)
        {
            if (isDefaultPriceSelected)
            {
                if (isIngredient)
                {
                    cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.ApplicationSettings, BestmixToken.Tooltip_IngredientDefaultPrice));
                }
            }
            if (isPriceOverlay)
            {
                if (isIngredient)
                {
                    if (ingredientPriceSiteId != null && ingredientPriceSiteId != -1)
                    {
                        cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Site, BestmixToken.Tooltip_IngredientSiteOverlayWithParams.WithParams(ingredientPriceSite)));
                    }
                    else if (ingredientPriceCustomerId != null && ingredientPriceCustomerId != -1)
                    {
                        cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Customer, BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(ingredientPriceCustomer)));
                    }
                }
                else if (isProduct)
                {
                    // A product overlay shows the customer icon, named after customerDescription,
                    // when a description is given; otherwise it shows the generic product icon.
                    if(customerDescription == null)
                    {
                        cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Product, BestmixToken.Tooltip_ProductPriceOverlay));
                    }
                    else
                    {
                        cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Customer, BestmixToken.Tooltip_IngredientCustomerOverlayWithParams.WithParams(customerDescription)));
                    }
                }
                else if (isRecipeBase)
                {
                    // Reached only when the row is neither an ingredient nor a product.
                    cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Recipe, BestmixToken.Tooltip_RecipePriceOverlay));
                }
            }
            if (isDiscountApplied && isIngredient)
            {
                cellDecoration.Icons.Add(new NorrorelGridIcon(BestmixImage.Discount, BestmixToken.Tooltip_DiscountApplied));
            }
        }
    }
}
