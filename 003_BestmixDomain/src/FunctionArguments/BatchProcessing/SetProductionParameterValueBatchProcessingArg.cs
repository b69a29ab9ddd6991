/*
 * Carries one property value to set on many entities across the given sites. The property is named
 * by a token string, and a decimal count is kept for compositions.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetProductionParameterValueBatchProcessingArg : CustomFunctionArgument
    {
        /// <summary>
        /// compositionDecimals defaults to 4 when the caller omits it.
        /// </summary>
        public SetProductionParameterValueBatchProcessingArg(List<int> entityIds, List<int> siteIds, object propertyValue, string propertyToken, int compositionDecimals = 4)
        {
            EntityIds = entityIds;
            SiteIds = siteIds;
            // The value is serialized to a JSON string here, so later changes to the original
            // object do not reach this argument.
            JsonValue = propertyValue.ToJson();
            PropertyToken = propertyToken;
            CompositionDecimals = compositionDecimals;
        }

        public List<int> EntityIds { get; set; }
        public List<int> SiteIds { get; set; }
        public string JsonValue { get; set; }
        public string PropertyToken { get; set; }
        public int CompositionDecimals { get; set; }
    }
}
