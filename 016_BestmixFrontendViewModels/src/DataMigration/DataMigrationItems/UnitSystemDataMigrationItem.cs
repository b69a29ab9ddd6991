/*
 * Offers unit systems as a migration item whose only option is the target folder.
 * CreateImportOptionsContext builds a form bound to this item and loads all folders from the API
 * into a tree lookup limited to unit-system folders. The picked id is stored in FolderId.
 * CreateDataMigrationOptions then copies that folder into the options, and CreateDataMigrator
 * returns a BX3 migrator or throws for any other migration type.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class UnitSystemDataMigrationItem : DataMigrationItem<UnitSystem>
    {
        public UnitSystemDataMigrationItem()
        {
            // Turns off batched and parallel running for this item.
            RunInBatches = false;
            RunInParallel = false;
        }

        [RequiredField]
        public int? FolderId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<UnitSystemDataMigrationItem> ctx = new() { Entity = this };
            IList<ListFolder> folderLookupValues = await viewModel.ApiClient.GetListObjects<ListFolder>();
            NorrorelGridContext<ListFolder> folderLookupGridContext = viewModel.GridContextBuilder.CreateTreeContext(folderLookupValues).WithLookupValueMember(x => x.Id);
            // Only folders whose DomainTypeName equals "UnitSystem" are offered.
            folderLookupGridContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(UnitSystem));
            ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderLookupGridContext, DisplayWidth.Medium, id => Task.FromResult(FolderId = id));

            return ctx;
        }

        protected override IDataMigrationOptions<UnitSystem> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var result = base.CreateDataMigrationOptions(viewModelFacade);
            // A null FolderId makes this cast throw InvalidOperationException, so a folder must be
            // picked first.
            result.ImportFolder = new Folder { Id = (int)FolderId! };
            return result;
        }

        protected override IDataMigrator<UnitSystem> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            // The match is by Name; any other migration type falls through to the throw.
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                return new BX3UnitSystemDataMigrator(viewModelFacade);
            }
            throw new NotImplementedException("Migration type is not yet implemented");
        }
    }
}
