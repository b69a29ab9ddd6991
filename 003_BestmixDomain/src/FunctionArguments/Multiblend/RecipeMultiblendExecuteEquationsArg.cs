/*
 * Carries a list of multiblend recipe ids and the kind of equation to execute, chosen from the
 * three values of the nested enum.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendExecuteEquationsArg : CustomFunctionArgument
{
    /// <summary>
    /// Leaves MultiblendRecipeIds null and EquationType at its default, RequirementsEquation, until
    /// the setters are used.
    /// </summary>
    public RecipeMultiblendExecuteEquationsArg()
    {
    }
    
    public RecipeMultiblendExecuteEquationsArg(
        List<int> multiblendRecipeIds, 
        FormulaEquationType equationType)
    {
        MultiblendRecipeIds = multiblendRecipeIds;
        EquationType = equationType;
    }

    public List<int> MultiblendRecipeIds { get; set; }
    
    public FormulaEquationType EquationType { get; set; }
    
    public enum FormulaEquationType 
    {
        RequirementsEquation,
        EvaluationEquation,
        FinancialEquation
    }
}
