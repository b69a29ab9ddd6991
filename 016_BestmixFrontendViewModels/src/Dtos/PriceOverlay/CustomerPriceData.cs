using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;

/// <summary>Result of pivoting the customer price overlays (ingredients, recipes, products as separate sub-row types within the table).</summary>
public class CustomerPriceData
{
    public List<CustomerPriceOverlayMaterialRow<ListIngredient>> IngredientRows { get; set; } = null!;
    public List<CustomerPriceOverlayMaterialRow<ListRecipe>> RecipeRows { get; set; } = null!;
    public List<CustomerPriceOverlayMaterialRow<ListProduct>> ProductRows { get; set; } = null!;
}
