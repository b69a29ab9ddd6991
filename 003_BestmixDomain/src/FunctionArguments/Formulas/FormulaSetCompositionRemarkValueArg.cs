/*
 * Carries a new remark text for a material, located by its own typed id and its parent's typed id.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetCompositionRemarkValueArg : CustomFunctionArgument
  {
    /// <summary>
    /// The empty constructor leaves all properties null, for object initializers or frameworks that
    /// create the object before setting its properties.
    /// </summary>
    public FormulaSetCompositionRemarkValueArg()
    {
    }

    public FormulaSetCompositionRemarkValueArg(
      NorrorelTypedId materialTypedId,
      NorrorelTypedId parentTypedId,
      string remarkValue)
    {
      MaterialTypedId = materialTypedId;
      ParentTypedId = parentTypedId;
      RemarkValue = remarkValue;
    }

    public NorrorelTypedId MaterialTypedId { get; set; }

    public NorrorelTypedId ParentTypedId { get; set; }

    public string RemarkValue { get; set; }
  }
}
