/*
 * Converts one typed list value of a parameter field into its export DTO. It copies the code and
 * fills one value slot chosen by data type: translations for multi-language text, a number for
 * numeric and price, and a string for every other type. Numbers may be rounded to the decimals
 * that the configured unit system gives for the parameter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportParameterFieldListValueMapper
{
    public static async Task<ImportExportParameterFieldListValue> Map(
        ITypedListValue parameterFieldListValue,
        Configuration configuration,
        ExportHelper exportHelper,
        Func<CodeInfo, bool> isValidAndLog,
        int parameterId)
    {
        ImportExportParameterFieldListValue exportParameterFieldListValue = new();

        exportParameterFieldListValue.FieldListCode = parameterFieldListValue.Code;

        if (parameterFieldListValue.DataType == NorrorelDataType.MultiLanguageText)
        {
            List<Domain.Dtos.ImportExportTranslation> translations = [];

            // A null text counts as an empty list, and locales with empty text are skipped.
            // MapDescription appends each remaining locale to translations.
            foreach (LocaleValue text in ((MultiLanguageText?)parameterFieldListValue.Value ?? []).Where(x => x.Text.IsNotNullOrEmpty()))
            {
                await ExportHelper.MapDescription(translations, configuration, exportHelper, isValidAndLog, text);
            }

            exportParameterFieldListValue.DescriptionValue = translations;
        }
        else if (parameterFieldListValue.DataType == NorrorelDataType.Numeric || parameterFieldListValue.DataType == NorrorelDataType.Price)
        {
            double? valueDouble = (double?)parameterFieldListValue.VisualValue;

            // Rounding applies only to Product configurations that have a unit system. For
            // example, 1.25 with one decimal becomes 1.3 under AwayFromZero, not the 1.2 that
            // banker's rounding would give.
            if (valueDouble is not null and var dblVal && configuration.DomainTypeName == BestmixDomainType.Product.Name && configuration.Settings.UnitSystemId is not null)
            {
                ParameterDecimalsValue parameterDecimalValue = (await exportHelper.GetConfigurationUnitSystem(configuration)).GetParameterDecimalValue(parameterId);
                valueDouble = dblVal.Round((int?)parameterDecimalValue?.NumberOfDecimals, MidpointRounding.AwayFromZero);
            }

            exportParameterFieldListValue.NumericValue = valueDouble;
        }
        else exportParameterFieldListValue.Value = parameterFieldListValue.Value?.ToString();

        return exportParameterFieldListValue;
    }
}
