/*
 * Carries a batch of push requests plus one shared reason for change. Each inner item names a
 * top-level framework formula, the selected push-pull framework, and a map from framework formula
 * ids to the ids of the formulas to push to.
 */
using System.Collections.Generic;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class FormulaExecuteMultiPushArg : CustomFunctionArgument
    {
        public FormulaExecuteMultiPushArg(List<FormulaExecuteMultiPushInnerArg> innerArgs, string reasonForChange)
        {
            InnerArgs = innerArgs;
            ReasonForChange = reasonForChange;
        }

        public List<FormulaExecuteMultiPushInnerArg> InnerArgs { get; set; }
        public string ReasonForChange { get; set; }
    }

    /// <summary>
    /// The list and the dictionary are kept by reference and have public setters, so later edits by
    /// the caller show through here.
    /// </summary>
    public class FormulaExecuteMultiPushInnerArg
    {
        public FormulaExecuteMultiPushInnerArg(int topLevelFrameworkFormulaId, Dictionary<int, List<int>> targetFormulaIdsByFrameworkFormulaId, int selectedPushPullFrameworkId)
        {
            TopLevelFrameworkFormulaId = topLevelFrameworkFormulaId;
            TargetFormulaIdsByFrameworkFormulaId = targetFormulaIdsByFrameworkFormulaId;
            SelectedPushPullFrameworkId = selectedPushPullFrameworkId;
        }

        public int TopLevelFrameworkFormulaId { get; set; }

        /// <summary>
        /// Each key maps to its own list of target ids, and the type allows an empty list under a
        /// key.
        /// </summary>
        public Dictionary<int, List<int>> TargetFormulaIdsByFrameworkFormulaId { get; set; }

        public int SelectedPushPullFrameworkId { get; set; }
    }
}
