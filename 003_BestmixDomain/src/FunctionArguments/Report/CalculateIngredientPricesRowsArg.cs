using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Report
{
    /// <summary>
    /// Selection for the ingredient prices report: the ingredients, the ingredient price lists and
    /// the language the report texts are given in.
    /// </summary>
    public class CalculateIngredientPricesRowsArg : CustomFunctionArgument
    {
        public CalculateIngredientPricesRowsArg(int[] selectedIngredientIds, int[] selectedIngredientPricelistIds, int dataLanguageId)
        {
            SelectedIngredientIds = selectedIngredientIds;
            SelectedIngredientPricelistIds = selectedIngredientPricelistIds;
            DataLanguageId = dataLanguageId;
        }

        public int[] SelectedIngredientIds { get; set; }

        public int[] SelectedIngredientPricelistIds { get; set; }

        public int DataLanguageId { get; set; }
    }
}
