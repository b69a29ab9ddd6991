/*
 * Carries the caller's choices for one migration run: target folders, site, animal type, price
 * list and free-form lists of codes, ids, switches and values. GetMigrationFunctionArgument in
 * DataMigratorBase copies most of these into the payload sent to the server.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration
{
    public class DataMigrationOptions<T> : IDataMigrationOptions<T>
    {
        public BestmixMigrationType MigrationType { get; set; }
        public Folder? ImportFolder { get; set; }
        public Folder? ImportFolder2 { get; set; }
        public Folder? ImportFolder3 { get; set; }
        public Folder? ImportFolder4 { get; set; }
        public List<string>? Prefixes { get; set; }
        public int? SiteId { get; set; }
        public int? AnimalTypeId { get; set; }
        public int? IngredientPricelistId { get; set; }
        public List<int>? SelectedFolders { get; set; }
        public List<string>? Codes { get; set; }
        public List<int?>? Ids { get; set; }
        public List<bool>? Switches { get; set; }
        public List<double?>? Values { get; set; }
        /// <summary>
        /// These default to true, so ImportInBestmix splits items into chunks of
        /// ImportSettings.BatchSize and runs ImportSettings.ParallelBatches chunks at once unless a
        /// caller turns them off.
        /// </summary>
        public bool RunInBatches { get; set; } = true;
        public bool RunInParallel { get; set; } = true;
        public bool ShowCheckBox { get; set; } = true;
    }
}
