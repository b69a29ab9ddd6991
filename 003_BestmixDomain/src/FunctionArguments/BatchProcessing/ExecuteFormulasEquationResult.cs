/*
 * Reports the outcome of an equation run over formulas as a success flag and a list of error
 * entries; the constructor sets both, and both stay writable afterwards.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.BatchProcessing;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class ExecuteFormulasEquationResult : CustomFunctionArgument
    {
        public ExecuteFormulasEquationResult(bool jobSuccessed, List<BatchProcessingEquationsErrorInfo> errorInfo)
        {
            JobSuccessed = jobSuccessed;
            ErrorInfo = errorInfo;
        }

        public bool JobSuccessed { get; set; }
        public List<BatchProcessingEquationsErrorInfo> ErrorInfo { get; set; }
    }
}
