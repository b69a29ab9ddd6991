/*
 * Bundles what is loaded to initialize a recipe: the main recipe, related recipes and their
 * dimension rows, products, prices, material and main-material rows, and id-keyed lookups for
 * overlay descriptions and active product ids. It holds only settable properties and builds
 * nothing itself, so each member stays null until assigned.
 */
using System.Collections.Generic;
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class RecipeInitializationData : IHasFormulaMaterialInitializationData
    {
        public Recipe MainRecipe { get; set; }
        public Product LinkedActiveProduct { get; set; }
        public List<Recipe> Recipes { get; set; }
        public Dimension Dimension { get; set; }
        public List<RecipeDimension> RecipeDimensions { get; set; }
        public List<Product> Products { get; set; }
        public List<PriceData> Prices { get; set; }
        public List<FormulaDataForClientMaterialRow> MaterialsData { get; set; }
        public List<FormulaDataForClientMainMaterialRow> MainMaterialsData { get; set; }
        public Dictionary<int, string> CustomerOverlayDescriptions { get; set; }
        public Dictionary<int, NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; set; }
    }
}
