/*
 * Contract for three extra-information collections (general parameter, nutrient, parameter), a way
 * to get a starting sequence for new entries, and read-only flags. Because it extends
 * IHasParameterSelectionValues, every implementer also carries ParameterSelections.
 */
#nullable enable

using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces
{
    public interface IHasExtraInformationValues : IHasParameterSelectionValues
    {
        ExtraGeneralParameterInformationValueCollection ExtraGeneralParameterInformationValues { get; }

        ExtraNutrientInformationValueCollection ExtraNutrientInformationValues { get; }

        ExtraParameterInformationValueCollection ExtraParameterInformationValues { get; }

        int GetNewExtraInformationStartSequence();

        /// <summary>
        /// Like the flags after it, this is get-only, so callers can read the flag but cannot set
        /// it through this interface; LiquidRecipe has the same name and type as the member of
        /// IHasLiquidRecipe.
        /// </summary>
        bool HasAdditionalExtraInformation { get; }

        bool HasConcentrateOption { get; }

        bool HasExtraNutrientInformation { get; }

        bool HasExtraParameterInformation { get; }

        bool ShowDisplayUnitOnTop { get; }

        bool LiquidRecipe { get; }
    }
}
