/*
 * Holds the recipe ids for a nutrient deviation report, with a nutrient selection table id and an
 * animal type id that may each be null.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    /// <summary>
    /// Sealed, so no other argument type can derive from it.
    /// </summary>
    public sealed class CalculateRecipeNutrientDeviationReportRowsArg : CustomFunctionArgument
    {
        public CalculateRecipeNutrientDeviationReportRowsArg(
            List<int> selectedRecipeIds,
            int? nutrientSelectionTableId,
            int? animalTypeId)
        {
            SelectedRecipeIds = selectedRecipeIds;
            NutrientSelectionTableId = nutrientSelectionTableId;
            AnimalTypeId = animalTypeId;
        }

        public List<int> SelectedRecipeIds { get; set; }

        public int? NutrientSelectionTableId { get; set; }

        public int? AnimalTypeId { get; set; }
    }
}
