// InitializeFixedFormulas of another generation of RecipeMultiblendDataHelper, kept here unchanged from the piece
// now at Helpers/Multiblend/RecipeMultiblendDataHelper.ActiveProductsAndFixedFormulas.cs: built on some forty names that exist nowhere in the tree
// (ActiveProductMasterTypedIdByActiveProductId, BpmContext, ColourDescription, CustomerDefault, DimensionByDimension ...). The version
// in that file builds. This file is left out of the build.
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.ExtensionMethods;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Linq;
using Norrorel.Framework.Security;
using Jaldatia.Business.Helpers;
using Jaldatia.Domain;
using Jaldatia.Domain.NorrorelEnums;
using Jaldatia.Domain.Blobs;
using Jaldatia.Domain.DomainObjectInterfaces;
using Jaldatia.Domain.DomainObjects.Multiblend;
using Jaldatia.Domain.DomainTypes;
using Jaldatia.Domain.Dtos;
using Jaldatia.Domain.Dtos.Analysis;
using Jaldatia.Domain.Dtos.Multiblend;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace Jaldatia.Business.Helpers.Multiblend;

public partial class RecipeMultiblendDataHelper
{
    /// <summary>
    /// Vult dimFormulaRelatedData vast met relevante data voor een multiblendberekeningen in de aangegeven mainFormulaTypedIds.
    /// </summary>
    public async Task InitializeFixedFormulas(HashSet<NorrorelTypedId> mainFormulaTypedIds, HashSet<NorrorelTypedId> allFormulaTypedIds)
    {
        Expression<Func<RecipeMultiblendData, object>>[] pathsToLoad =
        [
            x => x.RecipeMultiblend
        ];

        // Haal alle relevante recipes op met relevante data in 1 query per site
        var siteSpecificData = await this.GetRecipeMultiblendDataFromAllSites(allFormulaTypedIds, pathsToLoad);

        // Uitzoeken van alle relevante recipes
        List<Recipe> relatedRecipes = new();

        // Every recipe must have a matching site entry and multiblend data; First and the lookup
        // expect both to exist.
        foreach (var recipeRecipeMultiblend in this.RecipeMultiblendDimensionFormulaRelatedData.RecipesById.Values
            .Select(recipe => new
            {
                Recipe = recipe,
                RecipeMultiblend = siteSpecificData.First(x => x.SiteSettings.Id == recipe.SiteId).RecipeMultiblendDataById.GetValueForKey(recipe.Id).RecipeMultiblend
            }))
        {
            // Alleen recipes die deel uitmaken van 1 van de aangegeven mainFormulaTypedIds
            relatedRecipes.AddRange(recipeRecipeMultiblend.RecipeMultiblend.RecipeMultiblendFormulas
                .Where(recipeMultiblendFormula => mainFormulaTypedIds.Contains(recipeMultiblendFormula.TypedId))
                .Select(_ => recipeRecipeMultiblend.Recipe));
        }

        // Only the receipt code and colour description are mapped onto the related recipes.
        relatedRecipes.MapObjects(nameof(Recipe.FormulaReceiptCode), nameof(Recipe.ColourDescription));

        List<Norrorel.Framework.DomainObjects.QueryObject.MapSplit> formulaSplits = [Splits.Formula_FormulaInfos(null, this.User, recipeCollectionNames: ["RecipeDeclarations"])];
        List<Norrorel.Framework.DomainObjects.QueryObject.MapSplit> productSplits =
        [
            Splits.Product_FormulaInfos(this.User, includeIsActiveProduct: true),
            Splits.ProductMaster_ProductionOrderNumbers,
            new Norrorel.Framework.DomainObjects.QueryObject.MapSplit(this, "Product_VisualisationColour", "ProductVisualisationColour", "VisualisationColour", x => x),
            new Norrorel.Framework.DomainObjects.QueryObject.MapSplit(this, "Formula_ConstraintSet.Constraints", "Formula_ConstraintSet_Constraint", "Constraint", x => x)
        ];

        // Demand is loaded only when enabled, and each demand's dimension is linked to the already
        // loaded dimension by name, so an unknown name throws.
        if (BpmContext.OptimizationUserSettings.UseDemand)
        {
            productSplits.Add(new Norrorel.Framework.DomainObjects.QueryObject.MapSplit(this, "ProductDemands", "ProductDemand", "ProductDemands", (ProductDemand productDemand) =>
            {
                productDemand.Dimension.LinkedObject = this.DimensionByDimensionName[productDemand.DimensionName];
            }));
        }
        Norrorel.Framework.DomainObjects.QueryObject.MapSplit materialPricesSplit = new(this, "Product_MaterialPrices", "Product_MaterialPrice", "MaterialPrices", x => { return x; });
        if (BpmContext.OptimizationUserSettings.UseAllPrices)
        {
            productSplits.Add(materialPricesSplit);
        }

        // Uitzoeken welke relevante formula objecten en objecten gerelateerd aan die formula binnen de relevante recipes
        HashSet<NorrorelTypedId> relatedRecipeTypedIds = relatedRecipes.Select(x => x.TypedId).ToHashSet();
        // Formulas are limited to those that are both in a related recipe and one of the requested
        // main formulas.
        var relatedFormulaTypedIds =
            siteSpecificData.SelectMany(x => x.RecipeMultiblendDataById.Values.SelectMany(recipeMultiblendData => recipeMultiblendData.RecipeMultiblend.RecipeMultiblendFormulas
                .Where(recipeMultiblendFormula => relatedRecipeTypedIds.Contains(recipeMultiblendFormula.RecipeTypedId)
                                                && mainFormulaTypedIds.Contains(recipeMultiblendFormula.TypedId))
                .Select(recipeMultiblendFormula => recipeMultiblendFormula.TypedId))).ToHashSet();

        // Haal relevante formula objecten en objecten gerelateerd aan die formula op (in 1 query per site)
        var siteSpecificFormulaData = await this.GetFormulaDataFromAllSites(relatedFormulaTypedIds, formulaSplits, productSplits, []);

        // Haal de ingredient-, product- en materiaalprijzen op (in 1 query per site)
        bool ingredientPricelistIsField = BpmContext.OptimizationUserSettings.Ingredient_PricelistName.EqualsIgnoreCaseTrimmed(this.CustomerDefault.Ingredient_PricelistName);
        // When the configured price list name matches the customer default, the default list is
        // used; otherwise it is looked up by name, and null is passed when it is not found.
        var ingredientPricelist = ingredientPricelistIsField ? this.CustomerDefault.Ingredient_PriceList!
                                : ingredientPricelistIsField == false && this.PriceListByName.TryGetValue(BpmContext.OptimizationUserSettings.Ingredient_PricelistName!, out PriceList? foundIngredientPricelist) ? foundIngredientPricelist
                                : null;
        var siteSpecificPriceCalculator = this.GetPriceCalculatorFromAllSites(allFormulaTypedIds, ingredientPricelist);

        // The master-to-active swap back is deferred until the product of each product-master
        // formula is loaded, using that formula's own site map of active products to masters.
        siteSpecificData.SelectMany(siteSpecificRecipeMultiblend => siteSpecificRecipeMultiblend.RecipeMultiblendDataById)
            .SelectMany(recipeMultiblendDataByIdItem => recipeMultiblendDataByIdItem.Value.RecipeMultiblend.RecipeMultiblendFormulas.Where(x => x.MaterialTypeName.IsProductMaster()))
            .ForEach(formula =>
            {
                // Find the matching SiteSpecificFormulaData for the formula
                siteSpecificFormulaData.First(x => x.SiteSettings.Id == formula.SiteId)
                    .FormulaDataByTypedId.GetValueForKey(formula.MaterialTypedId)
                    .Product
                    .OnLoad(() => ReplaceActiveProductsWithTheirProductMasterForFormula(this.RecipeMultiblendDimensionFormulaRelatedData.FormulaById.GetValueForKey(formula.TypedId).GetTypedId(), formula.GetTypedId(), formula, siteSpecificPriceCalculator.First(x => x.SiteSettings.Id == formula.SiteId).ActiveProductMasterTypedIdByActiveProductId, this.RecipeMultiblendDimensionFormulaRelatedData));
            });
    }
}
