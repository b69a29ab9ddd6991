/*
 * Caps how many materials a query filter may hold: 10 when the logical operator name is exactly
 * And, and 100 for any other name.
 */
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
    public static class QueryDefinitionFilterHelper
    {
        public static int GetMaximumNumberOfMaterialsForLogicalOperatorName(string filterLogicalOperatorName)
        {
            if (filterLogicalOperatorName == "And")
            {
                return 10;
            }

            return 100;
        }
    }
}
