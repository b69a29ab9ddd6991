/*
 * Bundles what is returned for one formula, identified by DomainKey. It holds related data,
 * included sub-recipes and sub-products, prices, material and main-material rows, a nullable
 * pricelist id and a material constraint change flag.
 */
using System.Collections.Generic;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaDataForClientResult
    {
        public string DomainKey { get; set; }
        public FormulaRelatedData FormulaRelatedData { get; set; }
        public OverwritableCollection<Recipe> IncludedSubRecipes { get; set; }
        public OverwritableCollection<Product> IncludedSubProducts { get; set; }
        public OverwritableCollection<PriceData> Prices { get; set; }
        public List<FormulaDataForClientMaterialRow> MaterialsData { get; set; }
        public List<FormulaDataForClientMainMaterialRow> MainMaterialsData { get; set; }
        public int? IngredientPricelistIdOverride { get; set; }
        public bool MaterialConstraintChanged { get; set; }
    }
}
