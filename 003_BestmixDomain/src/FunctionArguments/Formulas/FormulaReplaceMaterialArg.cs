/*
 * Describes replacing one material in a formula. FormulaMaterialArg identifies the existing
 * material and NewMaterialTypedId identifies its replacement. Two flags name the equations to run
 * automatically afterwards. Every property has a private setter and is fixed by the constructor.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaReplaceMaterialArg : CustomFunctionArgument
  {
    public FormulaReplaceMaterialArg(
      FormulaMaterialArg formulaMaterialArg,
      NorrorelTypedId newMaterialTypedId,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation)
    {
      FormulaMaterialArg = formulaMaterialArg;
      NewMaterialTypedId = newMaterialTypedId;
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
    }

    public FormulaMaterialArg FormulaMaterialArg { get; private set; }

    public NorrorelTypedId NewMaterialTypedId { get; private set; }

    public bool AutomaticRunEvaluationEquation { get; private set; }

    public bool AutomaticRunFinancialEquation { get; private set; }
  }
}
