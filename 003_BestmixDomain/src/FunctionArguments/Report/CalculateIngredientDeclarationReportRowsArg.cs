/*
 * Carries the selected ingredient ids and declaration set ids, plus a flag for showing unassigned
 * ingredients, for the ingredient declaration report calculation.
 */
using System.Collections.ObjectModel;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    public class CalculateIngredientDeclarationReportRowsArg : CustomFunctionArgument
    {
        /// <summary>
        /// The collections are stored as passed, without copying, and the public setters allow them
        /// to be replaced later.
        /// </summary>
        public CalculateIngredientDeclarationReportRowsArg(ReadOnlyCollection<int> selectedIngredientIds, ReadOnlyCollection<int> selectedDeclarationSetIds, bool showUnassignedIngredients)
        {
            SelectedIngredientIds = selectedIngredientIds;
            SelectedDeclarationSetIds = selectedDeclarationSetIds;
            ShowUnassignedIngredients = showUnassignedIngredients;
        }

        public ReadOnlyCollection<int> SelectedIngredientIds { get; set; }
        public ReadOnlyCollection<int> SelectedDeclarationSetIds { get; set; }
        public bool ShowUnassignedIngredients { get; set; }
    }
}
