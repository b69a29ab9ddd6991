/*
 * Asynchronously appends import-export product data to a file path, given a data language and
 * configuration settings.
 */
using Bestmix.Domain.Blobs;
using Bestmix.ImportExport.Domain.ImportExportData;

namespace Bestmix.Frontend.ViewModels.Helpers.AppendHelpers.Interfaces;

public interface IAppendHelper
{
    Task AppendAsync(string filePath, ImportExportProducts newData, string dataLanguage, ConfigurationSettings settings);
}
