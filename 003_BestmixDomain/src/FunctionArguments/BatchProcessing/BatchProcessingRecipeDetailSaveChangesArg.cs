/*
 * Bundles formula detail changes, recipe rows and product master data for a batch recipe detail
 * save. Every collection and the master info object are created empty, so none of them starts
 * null.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing;

public class BatchProcessingRecipeDetailSaveChangesArg : CustomFunctionArgument
{
   public BatchProcessingFormulaDetailChanges Changes { get; set; }
   public bool ChangeAnimalTypeUpdateProducts { get; set; }
   public bool ChangeSiteUpdateProducts { get; set; }
   public string ReasonForChange { get; set; }
   public List<BatchProcessingRecipeDetailRow> Rows { get; set; } = [];
   /// <summary>
   /// One int key maps to a list of product master ids, so a key can list several.
   /// </summary>
   public Dictionary<int, List<int>> ProductMasterIdsByRecipeId { get; set; } = [];
   public BatchProcessingRecipeDetailProductMasterInfo ProductMasterInfo { get; set; } = new();
}
