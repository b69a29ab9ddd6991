/*
 * Carries one composition line of a product overview: a material in a product, with an optional
 * ingredient or sub-product id, its percentage and its ingoing weight.
 */
namespace Bestmix.Domain.Dtos.Formulas;

public class ProductOverviewCompositionDto
{
    /// <summary>
    /// Only the seven core values are set here. HierarchicalKey, ParentHierarchicalKey and
    /// IngredientOverlayDescription stay null until they are assigned afterwards.
    /// </summary>
    public ProductOverviewCompositionDto(int productId, int materialId, string materialType, int? ingredientId, int? subProductId, double? percentage, double? ingoingWeight)
    {
        ProductId = productId;
        MaterialId = materialId;
        MaterialType = materialType;
        IngredientId = ingredientId;
        SubProductId = subProductId;
        Percentage = percentage;
        IngoingWeight = ingoingWeight;
    }

    #region Properties

    public int ProductId { get; set; }

    public int MaterialId { get; set; }

    public string MaterialType { get; set; }

    public int? IngredientId { get; set; }

    public int? SubProductId { get; set; }

    public double? Percentage { get; set; }

    public double? IngoingWeight { get; set; }

    public string HierarchicalKey { get; set; }

    public string ParentHierarchicalKey { get; set; }

    public string IngredientOverlayDescription { get; set; }

    #endregion
}
