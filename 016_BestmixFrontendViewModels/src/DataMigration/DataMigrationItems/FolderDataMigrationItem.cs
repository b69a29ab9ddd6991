/*
 * Configures folder migration with two folder prefixes held on the settings object given to the
 * constructor. It runs without batches or parallelism and shows an empty options form. The
 * prefixes reach the migrator options as a two-entry list, and only the BX3 migration type yields
 * a migrator.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class FolderDataMigrationItem : DataMigrationItem<Folder>
    {
        public GeneralDataMigrationSettings ImportSettings { get; }

        [MaxLength(4)]
        public string PrefixConcentrateFolder
        {
            get { return ImportSettings.FolderPrefixConcentrateFolder; }
            set { ImportSettings.FolderPrefixConcentrateFolder = value; }
        }


        [MaxLength(4)]
        public string PrefixMixFolder
        {
            get { return ImportSettings.FolderPrefixMixFolder; }
            set { ImportSettings.FolderPrefixMixFolder = value; }
        }
        public FolderDataMigrationItem(GeneralDataMigrationSettings importSettings)
        {
            ImportSettings = importSettings;
            // Both flags are cleared in the constructor, so folder items are neither batched nor
            // run in parallel before any form is built.
            RunInBatches = false;
            RunInParallel  = false;
        }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<FolderDataMigrationItem> context = new NorrorelFormContext<FolderDataMigrationItem>()
            {
                Entity = this,
            };

            // Awaits an already completed task only so the async method contains an await; the
            // form has no fields.
            await Task.FromResult(true);

            return context;
        }


        protected override IDataMigrator<Folder> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            // Types are compared by Name; any other migration type throws NotImplementedException.
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                return new BX3FolderDataMigrator(viewModelFacade);
            }
            throw new System.NotImplementedException("Migration type is not yet implemented");
        }

        protected override IDataMigrationOptions<Folder> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            IDataMigrationOptions<Folder> options = base.CreateDataMigrationOptions(viewModelFacade);
            // Order matters: index 0 is the concentrate folder prefix and index 1 the mix folder
            // prefix. Neither appears on this form, so they carry whatever the settings object
            // already holds.
            options.Prefixes = new List<string>() { PrefixConcentrateFolder, PrefixMixFolder };

            return options;
        }
    }
}
