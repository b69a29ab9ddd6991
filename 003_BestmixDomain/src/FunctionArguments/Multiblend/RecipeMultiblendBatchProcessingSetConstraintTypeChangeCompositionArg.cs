/*
 * Carries the per-recipe batch rows for a multiblend constraint type change. The rows are held as
 * IEnumerable, so a lazy sequence passed in is evaluated again each time it is enumerated.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Multiblend
{
    public class RecipeMultiblendBatchProcessingSetConstraintTypeChangeCompositionArg : CustomFunctionArgument
    {
        public IEnumerable<BatchProcessingChangeCompositionPerRecipeRow> BatchProcessingRows;
        public RecipeMultiblendBatchProcessingSetConstraintTypeChangeCompositionArg(IEnumerable<BatchProcessingChangeCompositionPerRecipeRow> batchProcessingRows)
        {
            BatchProcessingRows = batchProcessingRows;
        }
    }
}
