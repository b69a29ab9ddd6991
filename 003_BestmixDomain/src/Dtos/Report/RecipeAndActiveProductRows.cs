/*
 * Pairs two sets of material consumption rows, one for a recipe and one for a product, as public
 * fields set by the primary constructor.
 */
namespace Bestmix.Domain.Dtos.Report;

public class RecipeAndActiveProductRows(ReportMaterialConsumptionRows recipeRows, ReportMaterialConsumptionRows productRows){
    public ReportMaterialConsumptionRows RecipeRows = recipeRows;
    public ReportMaterialConsumptionRows ProductRows = productRows;
}
