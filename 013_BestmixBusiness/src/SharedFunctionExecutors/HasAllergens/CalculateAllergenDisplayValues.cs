/*
 * Fills the display fields of an entity's allergen values for the allergen ids given as the
 * argument's IntList, skipping values blocked by security. For weight-unit allergens, the
 * concentration, max CC and particulate values are also converted from base units into the unit
 * system. Every selected value gets scaled percentages and particulate grams. A null or empty id
 * list changes nothing.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Bestmix.Business.Calculation;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework;

namespace Bestmix.Business.SharedFunctionExecutors.HasAllergens;

[ExecutesSharedFunction(nameof(CalculateAllergenDisplayValues))]
public class CalculateAllergenDisplayValues : BestmixSharedFunctionExecutor<IHasAllergens>
{
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var allergenIds = args.IntList ?? [];
        // The unit converter is built only when there is something to convert.
        if (allergenIds.Count != 0)
        {
            var unitConverter = await UnitConverterFactory.BuildUnitWeightOrVolumeOrOtherConverter(BusinessServices);

            foreach (var allergenValue in Entity.AllergenValues.Where(x => allergenIds.Contains(x.AllergenId) && x.BlockedBySecurity == false))
            {
                if (allergenValue.Allergen.Unit.UnitType == BestmixUnitType.WeightUnit)
                {
                    allergenValue.DisplayConcentrationValue = unitConverter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(allergenValue.Value, allergenValue.Allergen);
                    allergenValue.DisplayMaxCcValue = unitConverter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(allergenValue.MaxCcValue, allergenValue.Allergen);
                    allergenValue.DisplayParticulateValue = unitConverter.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(allergenValue.ParticulateValue, allergenValue.Allergen);
                    // A change notification for DisplayTotalCcValue is raised here because that
                    // property is not assigned directly.
                    allergenValue.NotifyOfPropertyChange(nameof(allergenValue.DisplayTotalCcValue));
                }

                allergenValue.DisplayParticulateValueInGram = allergenValue.ParticulateValueInGram * Constants.PARTICULATE_CONTAMINATION_UNIT_FACTOR;
                // Stored percentages are scaled by 100 for display; e.g. 0.25 becomes 25.
                allergenValue.DisplayPercentage = allergenValue.Percentage * 100;
                allergenValue.DisplayParticulatePercentage = allergenValue.ParticulatePercentage * 100;
            }
        }

        return FunctionResponse.Ok();
    }
}
