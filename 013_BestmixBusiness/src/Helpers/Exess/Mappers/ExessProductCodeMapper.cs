/*
 * Builds the product and material code strings sent to ExESS. A cross-reference mapping for the
 * entity id replaces the original code when one exists. Optional parts are joined with
 * underscores, and only null omits a part, so an empty string still adds a lone underscore.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.Blobs;

namespace Bestmix.Business.Helpers.Exess.Mappers;

public class ExessProductCodeMapper
{
    /// <summary>
    /// Example: ingredient 7 has no mapping, with code "ABC", customer "K1" and the prefix enabled,
    /// which gives "I_ABC_K1". A null table skips the lookup and uses the original code.
    /// </summary>
    public static string MapIngredientIdToExessProductCode(int ingredientId, string originalIngredientCode,
        string customerCode, CrossReferenceTable crossReferenceTable, bool usePrefix)
    {
        var mappingValue = crossReferenceTable?.RelationMappings
            .GetByDomainKey(new CrossReferenceTableMappingValue()
            {
                EntityId = ingredientId
            }.DomainKey);

        var ingredientCode = mappingValue == null ? originalIngredientCode : mappingValue.RelationCode;
        var customerCodePart = customerCode == null ? "" : $"_{customerCode}";

        if (usePrefix)
            return $"{ExessCodePrefixes.IngredientPrefix}{ingredientCode}{customerCodePart}";
        return $"{ingredientCode}{customerCodePart}";
    }

    /// <summary>
    /// Material codes always use the mixture-item prefix, for example CAS "64-17-5" becomes
    /// "X_64-17-5".
    /// </summary>
    public static string MapToExessProductMaterialCode(string casNumber)
    {
        return $"{ExessCodePrefixes.MixtureItemPrefix}{casNumber}";
    }

    /// <summary>
    /// Unlike the ingredient variant, the caller passes the prefix in as identifier. Example: "C_"
    /// with formula code "F9", site "S1" and a null customer gives "C_F9_S1".
    /// </summary>
    public static string MapFormulaIdToExessProductCode(int formulaIdInRelationTable, string originalFormulaCode,
        string customerCode, string siteCode, CrossReferenceTable crossReferenceTable, string identifier)
    {
        var mappingValue = crossReferenceTable?.RelationMappings.GetByDomainKey(
            new CrossReferenceTableMappingValue()
            {
                EntityId = formulaIdInRelationTable
            }.DomainKey);

        var formulaCode = mappingValue == null ? originalFormulaCode : mappingValue.RelationCode;
        var siteCodePart = siteCode == null ? "" : $"_{siteCode}";
        var customerCodePart = customerCode == null ? "" : $"_{customerCode}";
            
        return $"{identifier}{formulaCode}{siteCodePart}{customerCodePart}";
    }
}
