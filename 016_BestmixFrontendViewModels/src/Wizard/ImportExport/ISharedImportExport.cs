/*
 * Declares the shared state of the import and export wizard on top of the configuration. It holds
 * the loaded import/export entries with ids, the current import/export file, export selections, a
 * string array of files, a preview helper and temporary store ids. It also carries flags for
 * preview mode and for refreshing the preview.
 */
using Bestmix.Frontend.ViewModels.Helpers.ImportExport.Import;
using System.Collections.Generic;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Bestmix.ImportExport.Domain.DomainInterfaces;
using Bestmix.ImportExport.Domain.ImportExportDtos;
using Norrorel.Framework.ListObjects;

namespace Bestmix.Frontend.ViewModels.Wizard.ImportExport
{
    public interface ISharedImportExport : ISharedConfiguration
    {
        List<ImportExportWithId> ImportExportsWithId { get; set; }
        IImportExport ImportExportFile { get; set; }
        List<ListObject> ExportSelections { get; set; }
        string[] Files { get; set; }
        IImportPreviewHelper PreviewHelper { get; set; }
        bool IsPreviewImport { get; }
        List<int> TempStoreIds { get; set; }
        /// <summary>
        /// This is a method rather than a property, so each call may build a fresh filtered list.
        /// </summary>
        List<IImportExport> GetFilteredImportEntities();
        bool RefreshPreviewImport { get; set; }
    }
}
