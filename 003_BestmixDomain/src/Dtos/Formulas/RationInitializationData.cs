using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas;

/// <summary>
/// Everything gathered up front to set up a ration: the ration itself, its recipes, dimension rows,
/// products, prices and the rows served to the client.
/// </summary>
public class RationInitializationData :
    IHasFormulaMaterialInitializationData
{
    public Ration MainRation { get; set; }
    public Product LinkedActiveProduct { get; set; }
    /// <summary>
    /// One entry per recipe belonging to the main ration.
    /// </summary>
    public List<Recipe> Recipes { get; set; }

    public Dimension Dimension { get; set; }
    public RationDimension RationDimension { get; set; }

    /// <summary>
    /// Dimension rows of the recipes, as opposed to RationDimension, which belongs to the main
    /// ration.
    /// </summary>
    public List<RecipeDimension> RecipeDimensions { get; set; }

    public List<Product> Products { get; set; }
    public List<PriceData> Prices { get; set; }

    //one point of truth for data served to client TypeScript Formula objects
    public List<FormulaDataForClientMaterialRow> MaterialsData { get; set; }
    public List<FormulaDataForClientMainMaterialRow> MainMaterialsData { get; set; }

    // all the below are dictionaries for performance

    public Dictionary<int, string> CustomerOverlayDescriptions { get; set; }

    // provides the typedId of an active product by the id of the product master
    public Dictionary<int, Norrorel.Framework.Core.NorrorelTypedId> ActiveProductTypedIdByProductMasterId { get; set; }

    /// <summary>
    /// Outer key is a formula key string, inner key an ingredient id.
    /// </summary>
    public Dictionary<string, Dictionary<int, ProductionProperties>> IngredientProductionPropertiesPerIngIdPerFormula { get; set; }

    /// <summary>
    /// Outer key is a recipe id, inner key a site id.
    /// </summary>
    public Dictionary<int, Dictionary<int, ProductionProperties>> RecipeProductionPropertiesPerRecipePerSite { get; set; }

    /// <summary>
    /// Outer key is a domain key string, inner key a recipe key string.
    /// </summary>
    public Dictionary<string, Dictionary<string, ProductionProperties>> CustomerProductionPropertiesPerDomainKeyPerRecipe { get; set; }
}
