/*
 * Pairs a runtime Type with a JSON string for an ingredient price conversion. Neither value is
 * checked or parsed here.
 */
using System;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.FunctionArguments.HasIngredientPrices;

public class ConvertIngredientPriceValuesToIngredientPriceBaseArg : CustomFunctionArgument
{
    public ConvertIngredientPriceValuesToIngredientPriceBaseArg(Type type, string json)
    {
        Type = type;
        Json = json;
    }

    public Type Type { get; set; }

    public string Json { get; set; }
}
