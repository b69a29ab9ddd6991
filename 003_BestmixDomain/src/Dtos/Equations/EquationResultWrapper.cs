/*
 * Base for the equation result wrappers: a changes flag and a script log that callers set, plus
 * failure state that can only be copied in from an EquationResult through SetEquationResult, which
 * the derived constructors call.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Scripting.Helpers;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationResultWrapper
    {
        public bool Changes { get; set; }
        public List<NorrorelScriptLogLine> Log { get; set; }
        public bool IsFailed { get; private set; }
        public NorrorelTranslateToken FailureReason { get; private set; }

        public void SetEquationResult(EquationResult equationResult)
        {
            IsFailed = equationResult.IsFailed;
            FailureReason = equationResult.FailureReason;
        }
    }
}
