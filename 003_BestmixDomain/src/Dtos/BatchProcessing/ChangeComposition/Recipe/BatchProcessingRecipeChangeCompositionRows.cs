/*
 * Groups the rows of one recipe composition change into three lists: rows per material, rows per
 * recipe, and rows per recipe and material. The constructor sets each list once.
 */
using System.Collections.Generic;
using Norrorel.Framework.Attributes;

namespace Bestmix.Domain.Dtos.BatchProcessing.ChangeComposition.Recipe
{
    public class BatchProcessingRecipeChangeCompositionRows
    {
        public List<BatchProcessingRecipeChangeCompositionPerMaterialRow>
            ValuesByMaterialsRows { get; }

        /// <summary>
        /// The lists can only be set by the constructor, but their contents can still be changed
        /// through these references.
        /// </summary>
        public List<BatchProcessingRecipeChangeCompositionPerRecipeRow> ValuesByRecipesRows
        {
            get;
        }

        public List<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>
            ValuesByRecipesAndMaterialsRows { get; }

        public BatchProcessingRecipeChangeCompositionRows(
            List<BatchProcessingRecipeChangeCompositionPerMaterialRow> valuesByMaterialsRows,
            List<BatchProcessingRecipeChangeCompositionPerRecipeRow> valuesByRecipesRows,
            List<BatchProcessingRecipeChangeCompositionPerRecipeAndMaterialRow>
                valuesByRecipesAndMaterialsRows)
        {
            // The caller's lists are stored as given, with no copying and no null check.
            ValuesByMaterialsRows = valuesByMaterialsRows;
            ValuesByRecipesRows = valuesByRecipesRows;
            ValuesByRecipesAndMaterialsRows = valuesByRecipesAndMaterialsRows;
        }
    }
}
