/*
 * Carries the linked active product id, product and ingredient row models, and two nested
 * production-property maps. Both maps use an outer string key; the inner key is an int id in the
 * first and a string domain key in the second.
 */
using System.Collections.Generic;
using Bestmix.Domain.Dtos.Ingredients;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaGetActiveProductResult
    {
        public int LinkedActiveProductId { get; set; }
        public List<ProductRowModel> ProductRowModels { get; set; }
        public List<IngredientRowModel> IngredientRowModels { get; set; }
        public Dictionary<string, Dictionary<int, ProductionProperties>> IngredientProductionPropertiesPerIngIdPerFormula { get; set; }
        public Dictionary<string, Dictionary<string, ProductionProperties>> CustomerProductionPropertiesPerDomainKeyPerFormula { get; set; }
    }
}
