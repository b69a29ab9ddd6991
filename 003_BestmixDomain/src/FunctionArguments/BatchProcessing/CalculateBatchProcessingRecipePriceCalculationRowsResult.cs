/*
 * Returns the rows from a recipe price calculation along with two sets of recipe ids. It shares
 * the argument base class even though it carries results.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class CalculateBatchProcessingRecipePriceCalculationRowsResult : CustomFunctionArgument
{
   public List<BatchProcessingCalculatePricesRow> ResultRows { get; set; }
   public HashSet<int> ProcessedRecipeIds { get; set; }
   public HashSet<int> RecipeIdsWithoutActiveProduct { get; set; }
}
