/*
 * Pairs a material's typed id and a site id with the FormulaProjectMaterialPrice that applies to
 * them. The constructor sets all three values, and the public setters let callers replace any of
 * them later.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects;

public class FormulaProjectIngredientPrice
{
    public NorrorelTypedId MaterialTypedId { get; set; }

    public int SiteId { get; set; }

    public FormulaProjectMaterialPrice FormulaProjectMaterialPrice { get; set; }

    public FormulaProjectIngredientPrice(NorrorelTypedId materialTypedId, int siteId, FormulaProjectMaterialPrice formulaProjectMaterialPrice)
    {
        MaterialTypedId = materialTypedId;
        SiteId = siteId;
        FormulaProjectMaterialPrice = formulaProjectMaterialPrice;
    }
}
