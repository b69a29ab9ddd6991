/*
 * Holds report lookups keyed by id and cuts out the slice for one formula. The constructor stores
 * the given maps and lists. GetFormulaGetReportDataResult then looks up the entries for one
 * formula, customer, site and animal type, substituting new empty containers for missing keys, and
 * builds a FormulaGetReportDataResult from them.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulasGetReportDataResult
    {
        public List<int> NutrientPropertyLabelNutrientIds { get; set; }
        public Dictionary<int, MaterialProductionPropertiesCollection> ProductionParametersByCustomerId { get; set; }
        public Dictionary<int, Dictionary<int, ProductionProperties>> SiteProductionParametersBySiteId { get; set; }
        public Dictionary<int, List<RecipeProductionProperty>> ProductionPropertiesByRecipeId { get; set; }
        public Dictionary<int, List<ProductProductionProperty>> ProductionPropertiesByProductId { get; set; }
        public Dictionary<int?, List<int>> NutrientSelectionByAnimalTypeId { get; set; }
        public Dictionary<int?, List<int>> NutrientIngredientSelectionByAnimalTypeId { get; set; }
        public List<int> AllergenForRecipeSelection { get; set; }
        public List<int> AllergenSelection { get; set; }
        public List<int> ClaimSelection { get; set; }


        /// <summary>
        /// Assigns each argument to its property unchanged; no argument is checked for null here.
        /// </summary>
        public FormulasGetReportDataResult(List<int> nutrientPropertyLabelNutrientIds,
            Dictionary<int, MaterialProductionPropertiesCollection> productionParametersByCustomerId,
            Dictionary<int, Dictionary<int, ProductionProperties>> siteProductionParametersBySiteId,
            Dictionary<int, List<RecipeProductionProperty>> productionPropertiesByRecipeId,
            Dictionary<int, List<ProductProductionProperty>> productionPropertiesByProductId,
            Dictionary<int?, List<int>> nutrientSelectionByAnimalTypeId,
            Dictionary<int?, List<int>> nutrientIngredientSelectionByAnimalTypeId,
            List<int> allergenForRecipeSelection,
            List<int> allergenSelection,
            List<int> claimSelection)
        {
            NutrientPropertyLabelNutrientIds = nutrientPropertyLabelNutrientIds;
            ProductionParametersByCustomerId = productionParametersByCustomerId;
            SiteProductionParametersBySiteId = siteProductionParametersBySiteId;
            ProductionPropertiesByRecipeId = productionPropertiesByRecipeId;
            ProductionPropertiesByProductId = productionPropertiesByProductId;
            NutrientSelectionByAnimalTypeId = nutrientSelectionByAnimalTypeId;
            NutrientIngredientSelectionByAnimalTypeId = nutrientIngredientSelectionByAnimalTypeId;
            AllergenForRecipeSelection = allergenForRecipeSelection;
            AllergenSelection = allergenSelection;
            ClaimSelection = claimSelection;
        }

        /// <summary>
        /// The recipe and product lookups both use formulaId as the key. The recipe, customer and
        /// site maps must be non-null because TryGetValue is called on them directly. Only the
        /// product map and the two animal-type maps may be null.
        /// </summary>
        public FormulaGetReportDataResult GetFormulaGetReportDataResult(int formulaId, int customerId, int siteId,
            int? animalTypeId)
        {
            // A formula with no entry, for example id 12 missing from the map, gets a new empty
            // list rather than null.
            if (!ProductionPropertiesByRecipeId.TryGetValue(formulaId, out var recipeProductionProperties))
            {
                recipeProductionProperties = new List<RecipeProductionProperty>();
            }

            if (ProductionPropertiesByProductId is null ||
                !ProductionPropertiesByProductId.TryGetValue(formulaId, out var productProductionProperties))
            {
                productProductionProperties = new List<ProductProductionProperty>();
            }

            // A missing customer yields a new MaterialProductionPropertiesCollection.
            if (!ProductionParametersByCustomerId.TryGetValue(customerId,
                out var materialProductionPropertiesCollection))
            {
                materialProductionPropertiesCollection = new MaterialProductionPropertiesCollection();
            }

            // A missing site yields a new empty dictionary of production properties.
            if (!SiteProductionParametersBySiteId.TryGetValue(siteId,
                out var siteMaterialProductionPropertiesCollection))
            {
                siteMaterialProductionPropertiesCollection = new Dictionary<int, ProductionProperties>();
            }

            // animalTypeId is checked first because a Dictionary lookup with a null key throws. A
            // null id, a null selection map or a missing key each give null. The label nutrient,
            // allergen and claim lists are passed through unfiltered for every formula.
            return new FormulaGetReportDataResult(
                NutrientPropertyLabelNutrientIds,
                materialProductionPropertiesCollection,
                siteMaterialProductionPropertiesCollection,
                recipeProductionProperties,
                productProductionProperties,
                animalTypeId is null ? null : NutrientSelectionByAnimalTypeId?.GetValueOrDefault(animalTypeId),
                animalTypeId is null ? null : NutrientIngredientSelectionByAnimalTypeId?.GetValueOrDefault(animalTypeId),
                AllergenForRecipeSelection,
                AllergenSelection,
                ClaimSelection);
        }
    }
}
