/*
 * Argument setting one ingredient's price. The value may be null, and the currency override is
 * null when the caller omits it.
 */
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.HasIngredientPrices;

public class SetIngredientPriceValueArg : CustomFunctionArgument
{
    public SetIngredientPriceValueArg(double? value, int ingredientId, int? overrideCurrencyId = null)
    {
        Value = value;
        IngredientId = ingredientId;
        OverrideCurrencyId = overrideCurrencyId;
    }

    public double? Value { get; set; }

    public int IngredientId { get; set; }

    public int? OverrideCurrencyId { get; set; }
}
