/*
 * Supplies an import preview. It has two grid context factories, one parameterless and one taking
 * a context name, an async load that yields an ImportResult, and a conversion of that result into
 * a FrontendTaskResult for an owning view model. It also has a DisplayToken and a
 * CreateDefaultGridContext flag.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Frontend.ViewModels.Helpers.FrontendTask;
using Bestmix.ImportExport.Domain.ImportExportDtos;

namespace Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;

public interface IImportPreviewHelper
{
    INorrorelGridContext CreateGridContext();

    INorrorelGridContext CreateGridContext(string contextName);

    Task<ImportResult> LoadImportData();

    FrontendTaskResult GetFrontendTaskResult(ViewModelBase owner, ImportResult importResult);

    NorrorelTranslateToken DisplayToken { get; }

    bool CreateDefaultGridContext { get; }
}
