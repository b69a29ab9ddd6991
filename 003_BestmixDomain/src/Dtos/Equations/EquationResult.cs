/*
 * Immutable outcome of an equation run, built only through the Failed and Completed factories
 * since both constructors are private. A failed result carries its translate token; a completed
 * one leaves FailureReason at its default value.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.Dtos.Equations
{
    public class EquationResult
    {
        public bool IsFailed { get; }
        public NorrorelTranslateToken FailureReason { get; }

        private EquationResult(NorrorelTranslateToken failureReason)
        {
            IsFailed = true;
            FailureReason = failureReason;
        }

        private EquationResult()
        {
            IsFailed = false;
        }

        public static EquationResult Failed(NorrorelTranslateToken failureReason)
        {
            return new EquationResult(failureReason);
        }

        public static EquationResult Completed()
        {
            return new EquationResult();
        }
    }
}
