/*
 * Carries the ingredient ids and entity ids chosen for an ingredient entity values report, as
 * read-only collections.
 */
using System.Collections.ObjectModel;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class CalculateIngredientEntityValuesReportRowsArg : CustomFunctionArgument
    {
        public CalculateIngredientEntityValuesReportRowsArg(
            ReadOnlyCollection<int> selectedIngredientIds,
            ReadOnlyCollection<int> selectedEntityIds)
        {
            // A ReadOnlyCollection only wraps its source list, so later changes made to that list
            // elsewhere still show through.
            SelectedIngredientIds = selectedIngredientIds;
            SelectedEntityIds = selectedEntityIds;
        }

        public ReadOnlyCollection<int> SelectedIngredientIds { get; set; }

        public ReadOnlyCollection<int> SelectedEntityIds { get; set; }
    }
}
