/*
 * Narrows the global constraints argument to one site and dimension by adding their integer ids.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class
    RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg : RecipeMultiblendShowGlobalConstraintsOptimizationParametricsWizardArg
{
    /// <summary>
    /// Passes null as the customer, so Customer is always null for this type; the site text and
    /// display version go to the widest base constructor.
    /// </summary>
    public RecipeMultiblendShowPerSiteConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId materialTypedId, string displayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, int? displayVersion, string site,
        bool isProductOnlyMaterial, bool isEnzyme, int siteId, int dimensionId) : base(currentValue, materialTypedId,
        displayValue, columnHeaderToken, targetDisplayToken, parametricsTarget, displayVersion, site, null,
        isProductOnlyMaterial, isEnzyme)
    {
        SiteId = siteId;
        DimensionId = dimensionId;
    }

    public int SiteId { get; }
    public int DimensionId { get; }
}
