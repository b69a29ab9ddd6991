/*
 * Collects the outcome of recipe post-processing, with the same two members as the product
 * version: saved product ids with domain keys and an entity creation log.
 */
using System.Collections.Generic;

using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Common
{
    public class ExecuteRecipePostProcessingProgress
    {
        /// <summary>
        /// Both properties start as null because the class has no constructor.
        /// </summary>
        public List<ProductIdWithDomainKey> SavedProductIdsWithDomainKey { get; set; }
        public EntityCreationLog EntityCreationLog { get; set; }
    }
}
