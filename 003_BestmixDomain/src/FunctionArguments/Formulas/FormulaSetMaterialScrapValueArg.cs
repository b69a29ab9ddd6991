using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries a list of scrap value changes, each naming a material and its parent formula by typed
  /// id with an optional new value.
  /// </summary>
  public class FormulaSetMaterialScrapValueArg : CustomFunctionArgument
  {
    public FormulaSetMaterialScrapValueArg(List<FormulaSetMaterialScrapValueItemArg> items)
    {
      Items = items;
    }

    /// <summary>
    /// Get-only and set only by the constructor, but the list itself can still be changed through
    /// this reference.
    /// </summary>
    public List<FormulaSetMaterialScrapValueItemArg> Items { get; }
  }

  public class FormulaSetMaterialScrapValueItemArg
  {
    public NorrorelTypedId MaterialTypedId { get; set; }

    public NorrorelTypedId ParentFormulaTypedId { get; set; }

    public double? VisualScrapValue { get; set; }
  }
}
