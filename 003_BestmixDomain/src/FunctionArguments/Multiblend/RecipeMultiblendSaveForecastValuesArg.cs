/*
 * Wraps a list of SaveForecastValuesArg items in a single argument, fully qualified through its
 * ForecastLists namespace; the setter lets the list be replaced later.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSaveForecastValuesArg : CustomFunctionArgument
{
    public RecipeMultiblendSaveForecastValuesArg(List<FunctionArguments.ForecastLists.SaveForecastValuesArg> saveForecastArgs)
    {
        SaveForecastArgs = saveForecastArgs;
    }

    public List<FunctionArguments.ForecastLists.SaveForecastValuesArg> SaveForecastArgs { get; set; }
}
