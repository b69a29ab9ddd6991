namespace Bestmix.ImportExport.Domain.Dtos;

/// <summary>
/// A parameter selected in a template, with its value and target value.
/// </summary>
public class ImportExportParameterSelectionValue : ImportExportParameterValue
{
}
