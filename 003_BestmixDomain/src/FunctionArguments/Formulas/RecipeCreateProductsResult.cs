/*
 * Collects the outputs of product creation for a recipe: saved product ids with domain keys,
 * several lists of communication and route ids, the saved initialized products and an entity
 * creation log. Only a parameterless constructor exists, so every property stays null until the
 * producer sets it.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
    public class RecipeCreateProductsResult : CustomFunctionArgument
    {
        public List<ProductIdWithDomainKey> SavedProductIdsWithDomainKey { get; set; }

        public List<int> ProductCommunicationIds { get; set; }

        public List<int> CommunicationRouteIds { get; set; }

        public List<int> CreatedProductCommunicationIds { get; set; }
        
        public List<Product> SavedInitializedProducts { get; set; }

        public EntityCreationLog EntityCreationLog { get; set; }

        public List<int> PendingProductCommunicationIds { get; set; }

        public RecipeCreateProductsResult()
        {
        }
    }
}
