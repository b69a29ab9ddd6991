/*
 * Flags for saving recipes: whether to save results, local constraints and swing, plus a reason
 * for the change. The three flags are fixed after construction, while ReasonForChange keeps a
 * setter and can be replaced later.
 */
using Norrorel.Framework.Core;

using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendSaveRecipesArg : CustomFunctionArgument
{
    public RecipeMultiblendSaveRecipesArg(bool saveResults,
        bool saveLocalConstraints,
        bool saveSwing,
        string reasonForChange)
    {
        SaveResults = saveResults;
        SaveLocalConstraints = saveLocalConstraints;
        SaveSwing = saveSwing;
        ReasonForChange = reasonForChange;
    }

    public bool SaveResults { get; }
    public bool SaveLocalConstraints { get; }
    public bool SaveSwing { get; }
    public string ReasonForChange { get; set; }
}
