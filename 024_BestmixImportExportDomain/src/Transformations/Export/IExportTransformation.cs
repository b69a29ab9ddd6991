/*
 * Contract for exports that turn transformation data into a string.
 */
using Bestmix.ImportExport.Domain.Transformations.Dtos;

namespace Bestmix.ImportExport.Domain.Transformations.Export;

/// <summary>
/// exporttransformation
/// </summary>
public interface IExportTransformation
{
    string Transform(ExportTransformationData transformationData);
}
