/*
 * Identifies a floater material and the formula it belongs to by typed ids, with a concentrate
 * flag; nothing can change after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetFloaterArg : CustomFunctionArgument
  {
    public FormulaSetFloaterArg(
      NorrorelTypedId parentFormulaTypedId,
      NorrorelTypedId floaterTypedId,
      bool isConcentrate)
    {
      ParentFormulaTypedId = parentFormulaTypedId;
      FloaterTypedId = floaterTypedId;
      IsConcentrate = isConcentrate;
    }

    public NorrorelTypedId ParentFormulaTypedId { get; private set; }

    public NorrorelTypedId FloaterTypedId { get; private set; }

    public bool IsConcentrate { get; private set; }
  }
}
