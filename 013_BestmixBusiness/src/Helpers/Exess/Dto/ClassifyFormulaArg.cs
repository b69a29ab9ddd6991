/*
 * Gathers everything a formula classification request needs into one object: connector URL, GHS
 * version and cross-reference ids from ApplicationSettings, plus code, descriptions, site,
 * customer, physical state and consolidated composition taken from either a Recipe or a Product.
 * The two constructors differ in three ways: which cross-reference table id they use, which id
 * identifies the formula in it, and the product code prefix, "C_" for recipes and "P_" for
 * products. ExessProductMapper later reads these fields to build the adapter product and its
 * composition.
 */
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Exess.Dto;

public class ClassifyFormulaArg
{
    /// <summary>
    /// Leaves every property at its default; the mapper enumerates GhsDescriptions, so that
    /// property must be set before mapping.
    /// </summary>
    public ClassifyFormulaArg()
    {
    }

    public ClassifyFormulaArg(Recipe recipe, IEnumerable<CompositionValue> consolidatedComposition, ApplicationSettings applicationSettings)
    {
        ExessConnectorUrl = applicationSettings.ExessConnectorUrl;
        ExessConnectorGhsVersion = applicationSettings.ExessConnectorGhsVersion;
        // Recipes are keyed in the recipe cross-reference table by their own Id.
        FormulaRelationTableId = applicationSettings.ExessRecipeCrossReferenceId;
        ExessLanguageCrossReferenceId = applicationSettings.ExessLanguageCrossReferenceId;
        FormulaIdInRelationTable = recipe.Id;
        IngredientRelationTableId = applicationSettings.ExessIngredientCrossReferenceId;
        ExessProductCodePrefix = "C_";

        GhsDescriptions = recipe.Description
            .Select(x => new
            {
                x.LanguageId,
                x.Text
            })
            .Select(x => (x.LanguageId, x.Text))
            .ToArray();
        FormulaCode = recipe.Code;
        // Site and Customer navigation properties are read only when the matching id is positive;
        // e.g. SiteId 0 gives a null SiteCode without touching recipe.Site, while CustomerId 5
        // reads recipe.Customer.Code.
        SiteCode = recipe.SiteId > 0
            ? recipe.Site.Code
            : null;
        CustomerCode = recipe.CustomerId > 0
            ? recipe.Customer.Code
            : null;
        GhsPhysicalStateName = recipe.GhsPhysicalStateName;
        // ToArray enumerates the composition once and stores that snapshot.
        ConsolidatedComposition = consolidatedComposition.ToArray();
    }
    
    public ClassifyFormulaArg(Product product, IEnumerable<CompositionValue> consolidatedComposition, ApplicationSettings applicationSettings)
    {
        ExessConnectorUrl = applicationSettings.ExessConnectorUrl;
        ExessConnectorGhsVersion = applicationSettings.ExessConnectorGhsVersion;
        // Products are keyed in the product master cross-reference table by their ProductMasterId,
        // not by their own id.
        FormulaRelationTableId = applicationSettings.ExessProductMasterCrossReferenceId;
        FormulaIdInRelationTable = product.ProductMasterId;
        IngredientRelationTableId = applicationSettings.ExessIngredientCrossReferenceId;
        ExessLanguageCrossReferenceId = applicationSettings.ExessLanguageCrossReferenceId;
        ExessProductCodePrefix = "P_";

        GhsDescriptions = product.Description
            .Select(x => new
            {
                x.LanguageId,
                x.Text
            })
            .Select(x => (x.LanguageId, x.Text))
            .ToArray();
        FormulaCode = product.Code;
        SiteCode = product.SiteId > 0
            ? product.Site.Code
            : null;
        CustomerCode = product.CustomerId > 0
            ? product.Customer.Code
            : null;
        GhsPhysicalStateName = product.GhsPhysicalStateName;
        ConsolidatedComposition = consolidatedComposition.ToArray();
    }

    public string? ExessConnectorUrl { get; set; }
    
    public int? IngredientRelationTableId { get; set; }
    
    public int? FormulaRelationTableId { get; set; }

    public int? ExessLanguageCrossReferenceId { get; set; }

    public BestmixGhsVersion ExessConnectorGhsVersion { get; set; }
    
    public string? ExessProductCodePrefix { get; set; }
        
    public string? CustomerCode { get; set; }
        
    /// <summary>
    /// Holds either a recipe Id or a product's ProductMasterId, depending on the constructor, and
    /// pairs with FormulaRelationTableId.
    /// </summary>
    public int FormulaIdInRelationTable { get; set; }
        
    public string FormulaCode { get; set; }
        
    public (int, string)[] GhsDescriptions { get; set; }
        
    public string? SiteCode { get; set; }
    
    public string? GhsPhysicalStateName { get; set; }
    
    public CompositionValue[] ConsolidatedComposition { get; set; }
    
    public class CompositionValue
    {
        public int IngredientId { get; set; }
        public string IngredientCode { get; set; }
        public string? IngredientCustomerCode { get; set; }
        public double Percentage { get; set; }
    }
}
