/*
 * Identifies a multiblend post-processing job by its Guid and the main recipes whose product data
 * is read afterwards. Both values are get-only after construction.
 */
#nullable disable
using Bestmix.Domain.DomainObjects;
using System;
using System.Collections.Generic;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.PostProcessing
{
    public class GetProductsDataAfterMultiblendPostProcessingArg 
        : CustomFunctionArgument
    {
        public GetProductsDataAfterMultiblendPostProcessingArg(Guid jobId, List<int> mainRecipeIds)
        {
            JobId = jobId;
            MainRecipeIds = mainRecipeIds;
        }
        
        public Guid JobId { get; }
        public List<int> MainRecipeIds { get; }
    }
}
