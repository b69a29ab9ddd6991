using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries a sub-recipe, the formula materials it applies to and flags, for one operation that
  /// either replaces or merges those materials, chosen by IsMerge.
  /// </summary>
  public class FormulaReplaceOrMergeMaterialsWithSubRecipeArg : CustomFunctionArgument
  {
    public FormulaReplaceOrMergeMaterialsWithSubRecipeArg(
      Recipe subRecipe,
      FormulaMaterialsArg formulaMaterialsArg,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation,
      bool isMerge)
    {
      SubRecipe = subRecipe;
      FormulaMaterialsArg = formulaMaterialsArg;
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
      IsMerge = isMerge;
    }

    public Recipe SubRecipe { get; private set; }
    public FormulaMaterialsArg FormulaMaterialsArg { get; private set; }
    public bool AutomaticRunEvaluationEquation { get; private set; }
    public bool AutomaticRunFinancialEquation { get; private set; }
    /// <summary>
    /// Not set by the constructor, so it stays null unless a caller assigns it afterwards.
    /// </summary>
    public string DefaultConstraintTypeName { get; set; }
    /// <summary>
    /// True selects merging into the sub-recipe, false selects replacing; it is settable after
    /// construction.
    /// </summary>
    public bool IsMerge { get; set; }
  }
}
