/*
 * Carries the composition-row inputs plus a RecipeId for the consolidated variant. The constructor
 * assigns all nine parameters to get-only properties and performs no checks, so the object cannot
 * change after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRowsArg : CustomFunctionArgument
{
    /// <summary>
    /// recipeId comes first, followed by the same eight parameters, in the same order, that the
    /// non-consolidated composition-row argument takes.
    /// </summary>
    public RecipeMultiblendBuildFormulaSnapshotConsolidatedCompositionRowsArg(
        int recipeId,
        NorrorelTypedId formulaTypedId,
        int selectedDimensionId,
        int formulaSiteId,
        string valueOptionName,
        string valueTypeName,
        int numberOfDecimals,
        bool showPrices,
        bool usesLoadedResults)
    {
        RecipeId = recipeId;
        FormulaTypedId = formulaTypedId;
        SelectedDimensionId = selectedDimensionId;
        FormulaSiteId = formulaSiteId;
        ValueOptionName = valueOptionName;
        ValueTypeName = valueTypeName;
        NumberOfDecimals = numberOfDecimals;
        ShowPrices = showPrices;
        UsesLoadedResults = usesLoadedResults;
    }

    public int RecipeId { get; }
    public NorrorelTypedId FormulaTypedId { get; }
    public int SelectedDimensionId { get; }
    public int FormulaSiteId { get; }
    public string ValueOptionName { get; }
    public string ValueTypeName { get; }
    public int NumberOfDecimals { get; }
    public bool ShowPrices { get; }
    public bool UsesLoadedResults { get; }
}
