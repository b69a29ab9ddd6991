/*
 * Collects what an ingredient classification request needs: connector URL, GHS version, and
 * language and ingredient cross-reference ids from ApplicationSettings, plus the ingredient's id,
 * code, customer code, GHS type, descriptions, physical state, EC number, EU id number and CAS
 * values. ExessProductMapper.MapIngredientToProduct turns it into an adapter product. There, the
 * GHS type name decides whether the product is a mixture and whether a single CAS number is sent.
 */
using System.Linq;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Exess.Dto;

public class ClassifyIngredientArg
{
    public ClassifyIngredientArg()
    {
    }
    
    public ClassifyIngredientArg(Ingredient ingredient, ApplicationSettings applicationSettings)
    {
        ExessConnectorUrl = applicationSettings.ExessConnectorUrl;
        ExessLanguageCrossReferenceId = applicationSettings.ExessLanguageCrossReferenceId;
        ExessIngredientCrossReferenceId = applicationSettings.ExessIngredientCrossReferenceId;
        ExessConnectorGhsVersion = applicationSettings.ExessConnectorGhsVersion;

        IngredientId = ingredient.Id;
        IngredientCode = ingredient.Code;
        // Customer is dereferenced only when CustomerId is positive; otherwise CustomerCode is
        // null.
        CustomerCode = ingredient.CustomerId > 0
            ? ingredient.Customer.Code
            : null;
        GhsTypeName = ingredient.GhsTypeName;

        // Descriptions are flattened to (LanguageId, Text) tuples so the mapper can translate
        // language ids through the language cross-reference table.
        GhsDescriptions = ingredient.GhsDescription
            .Select(x => new
            {
                x.LanguageId,
                x.Text
            })
            .Select(x => (x.LanguageId, x.Text))
            .ToArray();

        GhsPhysicalStateName = ingredient.GhsPhysicalStateName;
        GhsEgNumber = ingredient.GhsEgNumber;
        GhsEuIdNumber = ingredient.GhsEuIdNumber;
        GhsCasValues = ingredient.GhsCasValues;
    }

    public string? ExessConnectorUrl { get; set; }

    public int? ExessLanguageCrossReferenceId { get; set; }
    
    public int? ExessIngredientCrossReferenceId { get; set; }
    
    public BestmixGhsVersion ExessConnectorGhsVersion { get; set; }
    
    public int IngredientId { get; set; }
    
    public string IngredientCode { get; set; }
    
    public string? CustomerCode { get; set; }
    
    public string? GhsTypeName { get; set; }
    
    public (int, string)[] GhsDescriptions { get; set; }
    
    public string? GhsPhysicalStateName { get; set; }
    
    public string? GhsEgNumber { get; set; }
    
    public string? GhsEuIdNumber { get; set; }
    
    public GhsCasValueCollection GhsCasValues { get; set; }
}
