/*
 * Data holder for a multiblend material's price decoration. The constructor fixes the three
 * material-kind flags. The visual price, the overlay and default markers, and the ingredient
 * price's site and customer (ids and display strings) stay null or false until a caller sets them.
 */
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.Multiblend.Rows;

public class MultiblendMaterialPriceDecorationData : IHasMultiblendMaterialPriceDecoration
{
    public MultiblendMaterialPriceDecorationData(bool isIngredient, bool isProduct, bool isRecipeBase)
    {
        IsIngredient = isIngredient;
        IsProduct = isProduct;
        IsRecipeBase = isRecipeBase;
    }

    public double? VisualPrice { get; set; }

    public bool IsPriceOverlay { get; set; }

    public bool IsPriceDefault { get; set; }

    public int? IngredientPriceSiteId { get; set; }

    public int? IngredientPriceCustomerId { get; set; }

    public string IngredientPriceSite { get; set; }

    public string IngredientPriceCustomer { get; set; }
    public bool IsIngredient { get; set; }

    public bool IsProduct { get; set; }

    public bool IsRecipeBase { get; set; }
}
