using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Frontend.ViewModels.Dtos.PriceOverlay;

/// <summary>Pivoted result of site price overlays: separate row types for ingredients, recipes and products.
/// Site columns are valid for all three types.</summary>
public class SitePriceData
{
    public List<SitePriceOverlayMaterialRow<ListIngredient>> IngredientRows { get; set; } = null!;
    public List<SitePriceOverlayMaterialRow<ListRecipe>> RecipeRows { get; set; } = null!;
    public List<SitePriceOverlayMaterialRow<ListProduct>> ProductRows { get; set; } = null!;
    
    /// <summary>Sites column ids projected in all ingredient/recipe/product rows.</summary>
    public List<int> SiteIds { get; set; } = null!;
}
