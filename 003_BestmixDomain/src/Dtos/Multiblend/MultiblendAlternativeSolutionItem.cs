/*
 * Builds the display labels for one alternative multiblend result: a header numbered from the
 * solution's zero-based Index plus one, and a total price in the given currency unit.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Globalization;

namespace Bestmix.Domain.Dtos.Multiblend;

public class MultiblendAlternativeSolutionItem
{
    public MultiblendAlternativeSolutionItem(RecipeMultiblendAlternativeSolutionResult solution, int priceValuesDecimals, string currencyUnit)
    {
        // A new NumberFormatInfo has culture-independent separators, so "N" with 2 digits turns
        // 1234.5 into 1,234.50.
        var multiblendPrice = string.Format(new NumberFormatInfo() {NumberDecimalDigits = priceValuesDecimals }, "{0:N}", solution.MultiblendPrice);
        Header = BestmixToken.UiLabel_ResultWithParameter.WithParams(solution.Index + 1);
        TotalPrice = BestmixToken.Field_TotalPrice_Currency_Unit.WithParams(multiblendPrice,currencyUnit);
    }
    
    public NorrorelTranslateToken Header { get; set; }
    public NorrorelTranslateToken TotalPrice { get; set; }
}
