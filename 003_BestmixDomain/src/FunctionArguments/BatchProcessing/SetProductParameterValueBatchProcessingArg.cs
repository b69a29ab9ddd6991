/*
 * Carries one batch parameter update for many products: the set of product ids, the parameter
 * type, the new values, the product parameters to overwrite and an optional list of framework
 * values.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Enums;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.BatchProcessing
{
    public class SetProductParameterValueBatchProcessingArg : CustomFunctionArgument
    {
        /// <summary>
        /// frameworkParameterValues defaults to null when omitted. Every argument is stored by
        /// reference.
        /// </summary>
        public SetProductParameterValueBatchProcessingArg(List<ProductParameterWithFrameworkValueOverwritten> productParametersWithFrameworkValueOverwritten, HashSet<int> productIds, ParameterType parameterType, Dictionary<int, Dictionary<int, object>> valueByParameterIdByProductId, List<ParameterValue> frameworkParameterValues = null)
        {
            ProductIds = productIds;
            ProductParametersWithFrameworkValueOverwritten = productParametersWithFrameworkValueOverwritten;
            ParameterType = parameterType;
            ValueByParameterIdByProductId = valueByParameterIdByProductId;
            FrameworkParameterValues = frameworkParameterValues;
        }

        /// <summary>
        /// Held as a HashSet, so each product id appears at most once.
        /// </summary>
        public HashSet<int> ProductIds { get; set; }
        public List<ProductParameterWithFrameworkValueOverwritten> ProductParametersWithFrameworkValueOverwritten { get; set; }
        public ParameterType ParameterType { get; set; }
        /// <summary>
        /// A two-level dictionary with int keys at both levels and values typed object, so reading
        /// a value needs a cast.
        /// </summary>
        public Dictionary<int, Dictionary<int, object>> ValueByParameterIdByProductId { get; set; }
        public List<ParameterValue> FrameworkParameterValues { get; set; }
    }
}
