/*
 * Expression helper for code N, matching references such as (N7).
 */
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Domain.Helpers
{
    public class DomainNutrientExpressionHelper : DomainExpressionHelper
    {
        public DomainNutrientExpressionHelper() : base("N")
        {
        }
    }
}
