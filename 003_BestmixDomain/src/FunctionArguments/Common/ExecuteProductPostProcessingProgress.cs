/*
 * Collects the outcome of product post-processing: the saved product ids with their domain keys
 * and an entity creation log.
 */
using System.Collections.Generic;

using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Common
{
    public class ExecuteProductPostProcessingProgress
    {
            /// <summary>
            /// There is no constructor, so both properties stay null until a caller assigns them.
            /// </summary>
            public List<ProductIdWithDomainKey> SavedProductIdsWithDomainKey { get; set; }
            public EntityCreationLog EntityCreationLog { get; set; }
    }
}
