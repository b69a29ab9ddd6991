/*
 * Converts the display values of one allergen entry on the entity into stored base values. The
 * allergen id comes from the integer argument. Concentration, max and particulate values go
 * through the unit converter only when the allergen uses a weight unit. The particulate gram value
 * and both percentages are always rescaled. If the entity has no entry for the id, nothing is
 * changed and Ok is still returned.
 */
using Bestmix.Business.Calculation;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.SharedFunctionExecutors.HasAllergens;

[ExecutesSharedFunction("CalculateAllergenBaseValues")]
public class CalculateAllergenBaseValues : BestmixSharedFunctionExecutor<IHasAllergens>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        RequireCondition(args.Int.HasValue, "Allergen Id cannot be null");
        var allergenId = args.Int;
        var allergenConverter= await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(BusinessServices);
        // SingleOrDefault returns null when no entry matches, and throws when two entries share
        // the allergen id.
        var allergenValue = Entity.AllergenValues.SingleOrDefault(x => x.AllergenId == allergenId);
        if (allergenValue is not null)
        {
            // Allergens whose unit is not a weight unit keep their previous Value, MaxCcValue and
            // ParticulateValue.
            if (allergenValue.Allergen.Unit.UnitType == BestmixUnitType.WeightUnit)
            {
                allergenValue.Value = allergenConverter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(allergenValue.DisplayConcentrationValue, allergenValue.Allergen);
                allergenValue.MaxCcValue = allergenConverter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(allergenValue.DisplayMaxCcValue, allergenValue.Allergen);
                allergenValue.ParticulateValue = allergenConverter.ConvertWeightOrVolumeOrOtherFromUnitSystemToBase(allergenValue.DisplayParticulateValue, allergenValue.Allergen);
            }
            allergenValue.ParticulateValueInGram = allergenValue.DisplayParticulateValueInGram / Norrorel.Framework.Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR;
            // Percentages are shown as whole percent and stored as fractions, so a
            // DisplayPercentage of 12.5 becomes 0.125.
            allergenValue.Percentage = allergenValue.DisplayPercentage / 100;
            allergenValue.ParticulatePercentage = allergenValue.DisplayParticulatePercentage / 100;
        }
        return FunctionResponse.Ok();
    }
}
