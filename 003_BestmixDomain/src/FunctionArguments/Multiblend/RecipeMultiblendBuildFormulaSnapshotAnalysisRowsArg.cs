/*
 * Carries four inputs for building formula snapshot analysis rows. The constructor copies each
 * parameter unchanged into a get-only property and checks nothing, so zero or negative ids and a
 * null name are stored as given.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildFormulaSnapshotAnalysisRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildFormulaSnapshotAnalysisRowsArg(
        NorrorelTypedId formulaTypedId,
        int selectedDimensionId,
        int formulaSiteId,
        string valueOptionName)
    {
        FormulaTypedId = formulaTypedId;
        SelectedDimensionId = selectedDimensionId;
        FormulaSiteId = formulaSiteId;
        ValueOptionName = valueOptionName;
    }

    public NorrorelTypedId FormulaTypedId { get; }
    public int SelectedDimensionId { get; }
    public int FormulaSiteId { get; }
    public string ValueOptionName { get; }
}
