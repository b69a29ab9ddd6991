/*
 * Returns the valid finalized products together with the entity creation log; both references are
 * read-only after construction, though the list itself can still be changed.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeFinalizeProductsResult : CustomFunctionArgument
    {
        public RecipeFinalizeProductsResult(
            List<Product> validProducts,
            EntityCreationLog entityCreationLog)
        {
            ValidProducts = validProducts;
            EntityCreationLog = entityCreationLog;
        }

        public List<Product> ValidProducts { get; }
        public EntityCreationLog EntityCreationLog { get; }
    }
}
