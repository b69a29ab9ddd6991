/*
 * Maps one row of a table parameter to its export DTO. It keeps the row index and sends every
 * parameter value, in row order, through ExportParameterValueMapper.
 */
using Bestmix.Business.Helpers;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public class ExportParameterTableDataValueMapper
{
    public static async Task<ImportExportParameterTableValue?> Map(
        TableParameterRow row,
        Configuration configuration,
        ExportHelper exportHelper,
        Func<CodeInfo, bool> isValidAndLog,
        int dataLanguageId, ParameterValueHelper parameterValueHelper)
    {
        ImportExportParameterTableValue exportParameterTableValue = new();
        exportParameterTableValue.Index = row.Index;
        List<ImportExportParameterValue> parameterValues = [];
        foreach (var parameterValue in row.ParameterValues)
        {
            var parameter = parameterValue.Parameter;
            // Visual values are calculated for non-report parameters before mapping, so the value
            // mapper sees them already set.
            if (!parameter.IsReportParameter)
            {
                parameterValueHelper.CalculateAndSetVisualValues(parameter);
            }

            var exportParameterValue = await ExportParameterValueMapper.Map(parameterValue, configuration, exportHelper, isValidAndLog, dataLanguageId, parameterValueHelper);
            // If one value fails to map, the whole row is dropped rather than exported with a gap.
            if (exportParameterValue is null)
            {
                return null;
            }

            parameterValues.Add(exportParameterValue);
        }
        exportParameterTableValue.ParameterValues = parameterValues;
        return exportParameterTableValue;
    }
}
