/*
 * Resolves production settings for a material (threshold, capacity, rounding factor and
 * availability) from the shared formula-related data given at construction, and only reads that
 * data. The site lookup picks one of three two-level dictionaries by material type, keyed first by
 * site id and then by material id. The customer lookup instead uses a domain key built from id,
 * type and concentrate flag. Threshold, capacity and rounding factor chain material info, customer
 * properties and site properties with null-coalescing, so the first non-null source wins; products
 * never fall back to the site level there.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Business.Helpers.Multiblend;

public class FormulaDataProductionPropertiesHelper
{
    /// <summary>
    /// Shared lookup data; this helper never modifies it, so one instance can answer many queries
    /// against the same data.
    /// </summary>
    private readonly RecipeMultiblendFormulaRelatedData _globalFormulaRelatedData;

    public FormulaDataProductionPropertiesHelper(RecipeMultiblendFormulaRelatedData globalFormulaRelatedData)
    {
        _globalFormulaRelatedData = globalFormulaRelatedData;
    }

    /// <summary>
    /// Picks the dictionary by material type, then does two lookups: site id, then material id. A
    /// site with no entry returns null before the second lookup is attempted.
    /// </summary>
    public ProductionProperties GetProductionPropertyForMaterialAndSite(string materialTypeName, int materialId, int siteId)
    {
        Dictionary<int, Dictionary<int, ProductionProperties>> productionPropertiesDictionaryBySiteId;
        if (DomainTypeHelper.IsIngredient(materialTypeName))
        {
            productionPropertiesDictionaryBySiteId = _globalFormulaRelatedData.IngredientProductionPropertiesBySiteId;
        }
        else if (DomainTypeHelper.IsRecipe(materialTypeName))
        {
            productionPropertiesDictionaryBySiteId = _globalFormulaRelatedData.RecipeProductionPropertiesBySiteId;
        }
        else if (DomainTypeHelper.IsProduct(materialTypeName))
        {
            productionPropertiesDictionaryBySiteId = _globalFormulaRelatedData.ProductProductionPropertiesBySiteId;
        }
        else
        {
            // Any type that is not an ingredient, recipe or product ends up here, so IsAvailable
            // and the site fallbacks throw for it too.
            throw new Exception("Unsupported material type for production properties");
        }

        var productionPropertiesDictionaryByMaterialId = productionPropertiesDictionaryBySiteId.GetValueForKey(siteId);
        if (productionPropertiesDictionaryByMaterialId is null)
        {
            return null;
        }

        // Whatever the material lookup yields is passed straight back, which is why every caller
        // reads it through ?. before touching a property.
        var productionProperties = productionPropertiesDictionaryByMaterialId.GetValueForKey(materialId);
        return productionProperties;
    }

    /// <summary>
    /// Customer-level properties ignore the site entirely; the key comes from the DomainKey of a
    /// MaterialProductionProperties built from id, type name and concentrate flag.
    /// </summary>
    public ProductionProperties GetProductionPropertyForMaterialAndCustomer(string materialTypeName, int materialId, bool isConcentrate)
    {
        var customerProductionPropertiesDomainKey = new MaterialProductionProperties(materialId, materialTypeName, isConcentrate).DomainKey;
        var productionProperty = _globalFormulaRelatedData.CustomerProductionPropertiesByDomainKey.GetValueForKey(customerProductionPropertiesDomainKey);
        return productionProperty;
    }

    /// <summary>
    /// Precedence example: with applyProductionMinimum true and ProductionMinimum 5, the result is
    /// 5. With the flag false, the customer threshold is used if set; otherwise the site threshold
    /// is used, except for products, which then get null.
    /// </summary>
    public double? GetThreshold(string materialTypeName, int id, int siteId, bool isConcentrate, MaterialInfo materialInfo, bool applyProductionMinimum)
    {
        var threshold = (applyProductionMinimum ? materialInfo?.ProductionMinimum : null)
                ?? GetProductionPropertyForMaterialAndCustomer(materialTypeName, id, isConcentrate)?.Threshold
                ?? (DomainTypeHelper.IsProduct(materialTypeName) ? null : GetProductionPropertyForMaterialAndSite(materialTypeName, id, siteId)?.Threshold)
            ;
        return threshold;
    }

    /// <summary>
    /// Same three-step precedence as GetThreshold, but reading Capacity from material info and from
    /// both property levels.
    /// </summary>
    public double? GetCapacity(string materialTypeName, int id, int siteId, bool isConcentrate, MaterialInfo materialInfo, bool applyProductionMinimum)
    {
        var capacity = (applyProductionMinimum ? materialInfo?.Capacity : null)
                ?? GetProductionPropertyForMaterialAndCustomer(materialTypeName, id, isConcentrate)?.Capacity
                ?? (DomainTypeHelper.IsProduct(materialTypeName) ? null : GetProductionPropertyForMaterialAndSite(materialTypeName, id, siteId)?.Capacity)
            ;
        return capacity;
    }

    /// <summary>
    /// Returns a string. When applyStepValue is set and StepValue exists, it is formatted with the
    /// invariant culture, so 0.5 becomes "0.5" whatever the current culture's decimal separator.
    /// </summary>
    public string GetRoundingFactor(string materialTypeName, int id, int siteId, bool isConcentrate, MaterialInfo materialInfo, bool applyStepValue)
    {
        string roundingFactor = null;
        if (applyStepValue)
        {
            if (materialInfo is not null)
            {
                if (materialInfo.StepValue is not null)
                {
                    roundingFactor = $"{materialInfo.StepValue!.Value.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
                }
            }
        }

        // ??= only runs the chain when no step value was taken. LoadingSheetRoundingFactor is not
        // gated by applyStepValue, so it applies whenever material info is present.
        roundingFactor ??= materialInfo?.LoadingSheetRoundingFactor
            ?? GetProductionPropertyForMaterialAndCustomer(materialTypeName, id, isConcentrate)?.RoundingFactor
            ?? (DomainTypeHelper.IsProduct(materialTypeName) ? null : GetProductionPropertyForMaterialAndSite(materialTypeName, id, siteId)?.RoundingFactor)
            ;
        return roundingFactor;
    }

    /// <summary>
    /// False when the site or material has no entry or Available is null; an unsupported material
    /// type still throws from the site lookup.
    /// </summary>
    public bool IsAvailable(string materialTypeName, int id, int siteId)
    {
        var isAvailable = GetProductionPropertyForMaterialAndSite(materialTypeName, id, siteId)?.Available ?? false;
        return isAvailable;
    }
}
