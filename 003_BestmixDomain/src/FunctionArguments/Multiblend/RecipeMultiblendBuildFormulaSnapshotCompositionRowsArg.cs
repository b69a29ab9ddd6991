/*
 * Carries eight inputs for building formula snapshot composition rows. They are set once by the
 * constructor and read through get-only properties. Nothing is checked or defaulted, so every flag
 * and count arrives exactly as the caller passed it.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildFormulaSnapshotCompositionRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildFormulaSnapshotCompositionRowsArg(
        NorrorelTypedId formulaTypedId,
        int selectedDimensionId,
        int formulaSiteId,
        string valueOptionName,
        string valueTypeName,
        int numberOfDecimals,
        bool showPrices,
        bool usesLoadedResults)
    {
        FormulaTypedId = formulaTypedId;
        SelectedDimensionId = selectedDimensionId;
        FormulaSiteId = formulaSiteId;
        ValueOptionName = valueOptionName;
        ValueTypeName = valueTypeName;
        NumberOfDecimals = numberOfDecimals;
        ShowPrices = showPrices;
        UsesLoadedResults = usesLoadedResults;
    }

    public NorrorelTypedId FormulaTypedId { get; }
    public int SelectedDimensionId { get; }
    public int FormulaSiteId { get; }
    public string ValueOptionName { get; }
    public string ValueTypeName { get; }
    /// <summary>
    /// Stored as passed: the constructor places no bounds on it, so a negative count is kept
    /// unchanged.
    /// </summary>
    public int NumberOfDecimals { get; }
    public bool ShowPrices { get; }
    public bool UsesLoadedResults { get; }
}
