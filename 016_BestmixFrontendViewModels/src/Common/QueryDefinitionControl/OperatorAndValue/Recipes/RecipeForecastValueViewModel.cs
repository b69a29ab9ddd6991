/*
 * Holds a chosen forecast list id and the text to show for it. The parameterless constructor gives
 * an empty value whose text is a translated prompt, while the other copies the id and display
 * value from the given list.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common.QueryDefinitionControl.OperatorAndValue.Recipes
{
    public class RecipeForecastValueViewModel
    {
        public int? ForecastListId { get; set; }

        public RecipeForecastValueViewModel()
        {
            // ForecastListId is still null here, so the prompt text is used.
            DisplayText = GetDisplayText();
        }

        public RecipeForecastValueViewModel(ListForecastList forecastList)
        {
            ForecastListId = forecastList.Id;
            DisplayText = forecastList.DisplayValue;
        }

        public string DisplayText { get; set; }
        public bool HasValue => ForecastListId.HasValue;

        private string GetDisplayText()
        {
            if (!ForecastListId.HasValue)
            {
                return BestmixToken.UILabel_SelectForecastConditions.TokenTranslatedValue;
            }

            return DisplayText;
        }
    }
}
