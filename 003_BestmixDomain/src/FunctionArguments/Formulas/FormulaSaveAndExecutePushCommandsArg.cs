/*
 * Carries what a save-and-execute-push operation needs: the top-level framework formula, the
 * target formulas for each framework formula, the selected framework id and a change reason. All
 * properties are public and settable.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSaveAndExecutePushCommandsArg : CustomFunctionArgument
  {
    public FormulaSaveAndExecutePushCommandsArg(
      Recipe topLevelFrameworkFormula,
      Dictionary<int, List<int>> targetFormulaIdsByFrameworkFormulaId,
      int frameworkId,
      string reasonForChange)
    {
      TopLevelFrameworkFormula = topLevelFrameworkFormula;
      TargetFormulaIdsByFrameworkFormulaId = targetFormulaIdsByFrameworkFormulaId;
      // The constructor's frameworkId parameter is stored under the name
      // SelectedPushPullFrameworkId.
      SelectedPushPullFrameworkId = frameworkId;
      ReasonForChange = reasonForChange;
    }

    public Recipe TopLevelFrameworkFormula { get; set; }
    /// <summary>
    /// Maps a framework formula id to the ids of the formulas it is pushed to; one key can have
    /// several targets.
    /// </summary>
    public Dictionary<int, List<int>> TargetFormulaIdsByFrameworkFormulaId { get; set; }
    public string ReasonForChange { get; set; }
    public int SelectedPushPullFrameworkId { get; set; }
  }
}
