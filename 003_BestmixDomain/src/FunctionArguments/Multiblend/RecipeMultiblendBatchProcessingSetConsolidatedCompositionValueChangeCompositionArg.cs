/*
 * Extends the batch composition value change argument with the multiblend consolidated per-recipe
 * rows. The four shared inputs go to the base constructor, and only the rows are stored here.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg : SetCompositionValueChangeCompositionBatchProcessingArg
    {
        /// <summary>
        /// A public field rather than a property, so it can be reassigned after construction.
        /// </summary>
        public List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> BatchProcessingRows;
        public RecipeMultiblendBatchProcessingSetConsolidatedCompositionValueChangeCompositionArg(List<RecipeMaterialWithFrameworkValueOverwritten> recipeMaterialsWithFrameworkValueOverwritten, string fieldName, object newValue, string translatedEnumKey, List<BatchProcessingChangeConsolidatedCompositionPerRecipeRow> batchProcessingRows) : base(recipeMaterialsWithFrameworkValueOverwritten, fieldName, newValue, translatedEnumKey)
        {
            BatchProcessingRows = batchProcessingRows;
        }
    }
}
