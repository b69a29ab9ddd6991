/*
 * Describes a nutrient constraint for the local wizard, adding the nutrient id, the constraint
 * type name and a decimal count to the base Use and IsFixed flags.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class
    RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg : RecipeMultiblendShowLocalConstraintsOptimizationParametricsWizardArg
{
    /// <summary>
    /// The formula id fills the base MaterialTypedId and the nutrient text fills DisplayValue; no
    /// customer, site or version is set.
    /// </summary>
    public RecipeMultiblendShowLocalNutrientConstraintsOptimizationParametricsWizardArg(double? currentValue,
        NorrorelTypedId formulaTypedId, string nutrientDisplayValue, NorrorelTranslateToken columnHeaderToken,
        NorrorelTranslateToken targetDisplayToken, string parametricsTarget, bool use, bool isFixed, int nutrientId,
        string constraintTypeName, int numberOfDecimals) : base(currentValue, formulaTypedId, nutrientDisplayValue,
        columnHeaderToken, targetDisplayToken, parametricsTarget, use, isFixed)
    {
        NutrientId = nutrientId;
        ConstraintTypeName = constraintTypeName;
        NumberOfDecimals = numberOfDecimals;
    }

    public int NutrientId { get; }
    public string ConstraintTypeName { get; }
    public int NumberOfDecimals { get; }

    /// <summary>
    /// Replaces the base caption: it always uses the nutrient type word and never the material type
    /// or version, giving '&lt;nutrient word&gt; - &lt;DisplayValue&gt;' with UI-language
    /// capitalization.
    /// </summary>
    public override string ToString()
    {
        return BestmixDomainType.Nutrient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization() +
               " - " + DisplayValue;
    }
}
