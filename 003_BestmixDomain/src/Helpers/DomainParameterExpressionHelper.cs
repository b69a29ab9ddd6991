/*
 * Expression helper for code P, matching references such as (P5).
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Helpers
{
    public class DomainParameterExpressionHelper : DomainExpressionHelper
    {
        public DomainParameterExpressionHelper() : base("P")
        {
        }
    }
}
