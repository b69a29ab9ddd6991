/*
 * Argument for building import preview rows, holding the raw import data and the temp store ids;
 * the parameterless primary constructor lets it be created empty and filled through setters.
 */
using Norrorel.Framework.Core;

namespace Bestmix.ImportExport.Domain.ImportExportDtos.ImportPreviewDtos;

public class CreateEntityImportPreviewRowsArg() : CustomFunctionArgument
{
    public CreateEntityImportPreviewRowsArg(string importData, List<int> tempStoreIds) : this()
    {
        ImportData = importData;
        TempStoreIds = tempStoreIds;
    }

    public string? ImportData { get; set; }
    public List<int>? TempStoreIds { get; set; }
}
