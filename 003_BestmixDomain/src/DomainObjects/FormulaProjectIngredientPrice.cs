using Norrorel.Framework.Core;
using Norrorel.Framework.Core.Interfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.BlobsOptimizing.Requirements;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainObjects.RecipeIngredient;
using Bestmix.Domain.DomainObjects.RecipeNutritionalNeedFeed;
using Bestmix.Domain.DomainObjects.RecipeNutritionalNeedMineral;
using Bestmix.Domain.DomainObjects.RecipeNutritionalNeedNutritionalComponent;
using Bestmix.Domain.DomainObjects.RecipeNutritionalNeedSpash;
using Bestmix.Domain.DomainObjects.RecipeRecipeGroup;
using Bestmix.Domain.DomainObjects.RecipeRecipeGroup.Optimizing;
using Bestmix.Domain.DomainObjectToBlobsObject;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Optimization.Calculators.BeamSearch.Interfaces.V2;
using Bestmix.Optimization.Core;
using Bestmix.Optimization.Core.GenericOptimization.Interfaces;
using Bestmix.Optimization.LinearProgramming.Interfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

/// <summary>
/// Holder pairing a material and a site with the price entry that applies to them.
/// </summary>
public class FormulaProjectIngredientPrice
{
    public NorrorelTypedId MaterialTypedId { get; set; }

    /// <summary>
    /// The site the price applies to. The same material can appear under several sites.
    /// </summary>
    public int SiteId { get; set; }

    public FormulaProjectMaterialPrice FormulaProjectMaterialPrice { get; set; }

    /// <summary>
    /// Every argument is stored as given. Nothing is checked for null or validated against the
    /// other arguments.
    /// </summary>
    public FormulaProjectIngredientPrice(NorrorelTypedId materialTypedId, int siteId, FormulaProjectMaterialPrice formulaProjectMaterialPrice)
    {
        MaterialTypedId = materialTypedId;
        SiteId = siteId;
        FormulaProjectMaterialPrice = formulaProjectMaterialPrice;
    }
}
