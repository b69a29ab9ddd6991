/*
 * Holds the import/export wizard state. IsPreviewImport is derived from whether a PreviewHelper is
 * set. GetFilteredImportEntities narrows the loaded entries to those whose Id is selected in the
 * configuration's ObjectCollection1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using Bestmix.Frontend.ViewModels.Wizard.ImportExport;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Bestmix.ImportExport.Domain.DomainInterfaces;

namespace Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;

public class SharedImportExport : ISharedImportExport
{
    public List<ImportExportWithId> ImportExportsWithId { get; set; }

    public Configuration Configuration { get; set; } = default!;

    public bool HasPendingChanges { get; set; }

    public IImportExport ImportExportFile { get; set; } = default!;
    public List<ListObject> ExportSelections { get; set; }
    public string[] Files { get; set; }
    public IImportPreviewHelper? PreviewHelper { get; set; }
    public List<int>? TempStoreIds { get; set; }

    public bool IsPreviewImport => PreviewHelper != null;

    public bool RefreshPreviewImport { get; set; }

    /// <summary>
    /// ImportExportsWithId and Configuration must both be set before the call. The result keeps the
    /// order of ImportExportsWithId, not the order of the selection, and repeated ids stay
    /// repeated. Example: with entries whose ids are 3, 5 and 7 and a selection of {7, 3}, the
    /// result is the entries for 3 and 7, in that order.
    /// </summary>
    public List<IImportExport> GetFilteredImportEntities()
    {
        return ImportExportsWithId
            .Where(x => Configuration.Selections.ObjectCollection1.EntityIds.Contains(x.Id))
            .Select(x => x.ImportExport)
            .ToList();
    }
}
