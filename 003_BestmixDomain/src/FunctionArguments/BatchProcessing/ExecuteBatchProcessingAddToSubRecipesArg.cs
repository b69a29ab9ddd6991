/*
 * Carries composition rows, a lookup from one int key to lists of ids, and a reason text for
 * adding changes to sub-recipes. Rows is typed as a read-only collection, so code holding it
 * cannot add to or remove from it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;


namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class ExecuteBatchProcessingAddToSubRecipesArg : CustomFunctionArgument
{
   public ExecuteBatchProcessingAddToSubRecipesArg(IReadOnlyCollection<BatchProcessingChangeCompositionPerRecipeRow> rows, Dictionary<int, List<int>> mainRecipeIdsBySubRecipeId, string reasonForChange)
   {
      Rows = rows;
      MainRecipeIdsBySubRecipeId = mainRecipeIdsBySubRecipeId;
      ReasonForChange = reasonForChange;
   }
   
   public IReadOnlyCollection<BatchProcessingChangeCompositionPerRecipeRow> Rows { get; set; }
   /// <summary>
   /// Each key can map to several ids held in a list.
   /// </summary>
   public Dictionary<int, List<int>> MainRecipeIdsBySubRecipeId { get; set; }
   public string ReasonForChange { get; set; }
}
