using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Sets whether a material is available to the user within a formula. Both the formula and the
  /// material are identified by typed id, and a concentrate flag is passed along. All properties
  /// stay settable.
  /// </summary>
  public class FormulaSetMaterialUserAvailableArg : CustomFunctionArgument
  {
    public FormulaSetMaterialUserAvailableArg()
    {
    }

    public FormulaSetMaterialUserAvailableArg(
      NorrorelTypedId formulaTypedId,
      NorrorelTypedId materialTypedId,
      bool isConcentrate,
      bool userAvailable)
    {
      FormulaTypedId = formulaTypedId;
      MaterialTypedId = materialTypedId;
      IsConcentrate = isConcentrate;
      UserAvailable = userAvailable;
    }

    public NorrorelTypedId FormulaTypedId { get; set; }

    public NorrorelTypedId MaterialTypedId { get; set; }

    public bool IsConcentrate { get; set; }

    public bool UserAvailable { get; set; }
  }
}
