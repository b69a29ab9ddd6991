/*
 * Matches general typed values to template entries by their information-on-top property and drops
 * values with no matching entry. It copies each entry's SequenceTotal into the value's
 * DisplaySequence. It then returns two lists: the values shown on top that are not additional
 * totals, and all values shown on top.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.ExtraInformationValues;

namespace Bestmix.Frontend.ViewModels.Main.HasExtraInformation;

public static class GeneralExtraInformationTypedValueHelper
{
    public static (List<ExtraInformationTypedValue>, List<ExtraInformationTypedValue>)
        GetTypedValues(
            IEnumerable<(BestmixInformationOnTopProperty informationOnTopProperty, ExtraInformationTypedValue typedValue)> generalValuesByProperty,
            ExtraGeneralParameterInformationValueCollection extraGeneralParameterInformationValues)
    {
        // ToDictionary throws on a duplicate property, so each property may appear only once among
        // the template entries.
        var templateInfoByProperty =
            extraGeneralParameterInformationValues.ToDictionary(x => x.InformationOnTopProperty);

        var valuesWithTemplateInfo =
            generalValuesByProperty
                .Select(x => (x.typedValue, generalParameterInformationValue: templateInfoByProperty.GetValueOrDefault(x.informationOnTopProperty)))
                .Where(x => x.generalParameterInformationValue != null)
                .ToList();

        // The sequence is copied for every matched value, including ones that end up in neither
        // list.
        valuesWithTemplateInfo
            .ForEach(x => { x.typedValue.DisplaySequence = x.generalParameterInformationValue.SequenceTotal; });

        // For example, an entry with ShowOnTop true and AdditionalTotal true lands only in the
        // second list, and one with ShowOnTop false lands in neither.
        var generalInfoTypedValues = valuesWithTemplateInfo
            .Where(x => x.generalParameterInformationValue is { ShowOnTop: true, AdditionalTotal: false })
            .Select(x => x.typedValue)
            .ToList();

        var allGeneralInfoTypedValues = valuesWithTemplateInfo
            .Where(x => x.generalParameterInformationValue is { ShowOnTop: true })
            .Select(x => x.typedValue)
            .ToList();

        return (generalInfoTypedValues, allGeneralInfoTypedValues);
    }
}
