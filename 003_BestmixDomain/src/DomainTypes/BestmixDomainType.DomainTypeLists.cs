/*
 * Supplies fixed lists of domain types for several features: equations, item and overview reports,
 * batch processing per target, pricelist import, recipe export and status. Each method builds a
 * new list on every call from the class's static domain type members, so a caller may change its
 * copy without affecting other callers.
 */
using Norrorel.Framework.NorrorelEnums;
using System.Collections.Generic;

namespace Bestmix.Domain.DomainTypes
{
    public partial class BestmixDomainType : NorrorelDomainType
    {
        public static List<NorrorelDomainType> GetDomainTypesForEquation()
        {
            // Equations cover ingredients, recipes, rations and production orders, in that order.
            return new List<NorrorelDomainType>(){Ingredient,Recipe,Ration,ProductionOrder};
        }
       
        public static List<NorrorelDomainType> GetDomainTypesForItemReport()
        {
            // Item reports also include both project types and products; overview reports below
            // take only the first three.
            return new List<NorrorelDomainType>() { Ingredient, Recipe, Ration, RecipeProject, RationProject, Product };
        }
        public static List<NorrorelDomainType> GetDomainTypesForOverviewReport()
        {
            return new List<NorrorelDomainType>() { Ingredient, Recipe, Ration };
        }

        public static List<NorrorelDomainType> GetDomainTypesForBatchProcessingUnitSystem()
        {
            return new List<NorrorelDomainType>() { Nutrient,Parameter };
        }


        public static List<NorrorelDomainType> GetDomainTypesForBatchProcessingIngredientPricelist()
        {
            return new List<NorrorelDomainType>() { Ingredient };
        }

        public static List<NorrorelDomainType> GetDomainTypesForBatchProcessingIngredient()
        {
            // Ingredient batch processing touches nutrients, parameters and sites, while recipe
            // batch processing below touches only sites.
            return new List<NorrorelDomainType>() {  Nutrient, Parameter, Site };
        }

        public static List<NorrorelDomainType> GetDomainTypesForBatchProcessingRecipe()
        {
            return new List<NorrorelDomainType>() { Site };
        }

        public static List<NorrorelDomainType> GetDomainTypesForBatchProcessingRation()
        {
            // Returns an empty list, not null, so callers can iterate it without a check.
            return new List<NorrorelDomainType>() { };
        }
        public static List<NorrorelDomainType> GetDomainTypesForImportIngredientPricelist()
        {
            return new List<NorrorelDomainType>() {Ingredient };
        }
        public static List<NorrorelDomainType> GetDomainTypesForExportRecipe()
        {
            return new List<NorrorelDomainType>() { Parameter };
        }
        public static List<NorrorelDomainType> GetPossibleDomainTypesForStatus()
        {
            // Seven types can carry a status, from Customer through Lot.
            return new List<NorrorelDomainType>() { Customer, Ingredient, Recipe, Ration, ProductMaster, Product, Lot };
        }
    }
}
