/*
 * Holds one recipe price entry for a batch save. Unlike its neighbours, it has no base class.
 */
namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BatchProcessingRecipePricesSaveDataArg
{
    public int ProductMasterId { get; set; }
    public int RecipePricelistId { get; set; }
    public double? VisualRecipePrice { get; set; }
    public bool HasValueChangedForRecipePricelist { get; set; }
}
