/*
 * Names a source and a target formula id and the items to copy between them, with a flag that
 * switches the copy to recipe-to-ration mode.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Copy;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSelectiveCopyArg : CustomFunctionArgument
  {
    /// <summary>
    /// isCopyRecipeToRation defaults to false, so plain calls request an ordinary
    /// formula-to-formula copy.
    /// </summary>
    public FormulaSelectiveCopyArg(int sourceId, int targetId, List<FormulaSelectionItem> selectionItems, bool isCopyRecipeToRation = false)
    {
      SourceId = sourceId;
      TargetId = targetId;
      SelectionItems = selectionItems;
      IsCopyRecipeToRation = isCopyRecipeToRation;
    }

    public int SourceId { get; set; }
    public int TargetId { get; set; }
    public List<FormulaSelectionItem> SelectionItems { get; set; }
    public bool IsCopyRecipeToRation { get; set; }
  }
}
