using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Swing.References
{
    /// <summary>
    /// The reference values per material, nutrient and external constraint that deviations are
    /// measured against.
    /// </summary>
    public class SwingReferences
    {
        /// <summary>
        /// Gets or sets swing reference to the project defaults for each ingredient.
        /// </summary>
        public List<SwingIngredientReference> IngredientReferences { get; set; }

        /// <summary>
        /// Gets or sets swing reference to the project defaults for each sub-product.
        /// </summary>
        public List<SwingProductReference> SubProductReferences { get; set; }

        /// <summary>
        /// Gets or sets swing reference to the project defaults for each nutrient.
        /// </summary>
        public List<SwingNutrientReference> NutrientReferences { get; set; }

        /// <summary>
        /// The reference values for each external constraint.
        /// </summary>
        public List<SwingExternalMaterialReference> ExternalMaterialReferences { get; set; }
        
        /// <summary>
        /// Gets or sets whether there is no product (recipe or productmaster) with reference values in the list of SwingProductReferences.
        /// </summary>
        public bool NoReferenceProduct { get; set; }

        /// <summary>
        /// All lists are empty but non-null, so lookups find nothing instead of throwing.
        /// NoReferenceProduct is true because no product supplies references.
        /// </summary>
        public static SwingReferences Empty()
        {
            return new SwingReferences()
            {
                IngredientReferences = new List<SwingIngredientReference>(),
                SubProductReferences = new List<SwingProductReference>(),
                NutrientReferences = new List<SwingNutrientReference>(),
                ExternalMaterialReferences = new List<SwingExternalMaterialReference>(),
                NoReferenceProduct = true
            };
        }

        /// <summary>
        /// Returns the reference for an ingredient, a recipe or a product master, or null when none
        /// matches. The lists must not be null; Empty() guarantees this.
        /// </summary>
        public SwingReference GetMaterialReference(NorrorelTypedId materialTypedId)
        {
            // The switch matches on DomainTypeName as a string, so each case uses the nameof of
            // the domain type.
            switch (materialTypedId.DomainTypeName)
            {
                case nameof(BestmixDomainType.Ingredient):
                    // If there are duplicate ingredient ids, the first match wins.
                    var ingredientReference = IngredientReferences.FirstOrDefault(mr => mr.IngredientId == materialTypedId.Id);
                    return ingredientReference?.SwingReference;
                // Recipes and product masters share the SubProductReferences list but are matched
                // on different id fields.
                case nameof(BestmixDomainType.Recipe):
                    var recipeReference = SubProductReferences.FirstOrDefault(mr => mr.RecipeId == materialTypedId.Id);
                    return recipeReference?.SwingReference;
                case nameof(BestmixDomainType.ProductMaster):
                    var subProductReference = SubProductReferences.FirstOrDefault(mr => mr.ProductMasterId == materialTypedId.Id);
                    return subProductReference?.SwingReference;
                // Product ids are rejected on purpose. References are stored per product master,
                // as the comment in SwingProductReference explains.
                case nameof(BestmixDomainType.Product):
                    throw new ArgumentException(@"Wrong material type: 'Product'. Use the ProductMaster id instead to get the reference value.", nameof(materialTypedId));
                default:
                    throw new ArgumentException($@"Unexpected material type: '{materialTypedId.DomainTypeName}'", nameof(materialTypedId));
            }
        }
    }
}
