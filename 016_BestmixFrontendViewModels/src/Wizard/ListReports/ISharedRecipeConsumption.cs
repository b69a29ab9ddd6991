/*
 * Recipe consumption report state with included ingredient, recipe and product id lists, and
 * recipe ids paired with linked active product ids as int tuples. It also carries the spreadsheet
 * and configuration settings.
 */
using System;
using System.Collections.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

namespace Bestmix.Frontend.ViewModels.Wizard.ListReports
{
    public interface ISharedRecipeConsumption : ISharedConfiguration, ISpreadsheetState
    {
        public List<int> IncludedIngredientIds { get; set; }
        public List<int> IncludedRecipeIds { get; set; }
        public List<int> IncludedProductIds { get; set; }
        List<Tuple<int, int>> RecipeIdsWithLinkedActiveProductIds { get; set; }
    }
}
