/*
 * Carries an optional data language id and dimension id for building material stock rows. Each is
 * null when omitted and read-only afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialStockRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialStockRowsArg(
        int? dataLanguageId = null,
        int? dimensionId = null)
    {
        DataLanguageId = dataLanguageId;
        DimensionId = dimensionId;
    }

    public int? DataLanguageId { get; }
    public int? DimensionId { get; }
}
