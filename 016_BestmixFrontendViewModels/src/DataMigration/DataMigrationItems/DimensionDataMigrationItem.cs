/*
 * Lets the user choose a Dimension folder on a form bound to this item and passes that folder to
 * the migrator options as the import target. The lookup callback writes FolderId, which
 * CreateDataMigrationOptions then casts to int, so a folder must be chosen first.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class DimensionDataMigrationItem : DataMigrationItem<Dimension>
    {
        [RequiredField]
        public int? FolderId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<DimensionDataMigrationItem> context = new NorrorelFormContext<DimensionDataMigrationItem>()
            {
                Entity = this
            };
            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderSelector = viewModel.GridContextBuilder.CreateTreeContext<ListFolder>(folders,
                null, null, true)
            .WithLookupValueMember(x => x.Id);
            // Only folders whose DomainTypeName equals the Dimension type name, "Dimension", are
            // offered in the tree.
            folderSelector.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.IsEqual, typeof(Dimension).Name);
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderSelector, DisplayWidth.x300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            }
            );
            return context;
        }

        /// <summary>
        /// Returns the BX3 migrator without looking at the migration type.
        /// </summary>
        protected override IDataMigrator<Dimension> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3DimensionDataMigrator(viewModelFacade);
        }

        protected override IDataMigrationOptions<Dimension> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            IDataMigrationOptions<Dimension> options = base.CreateDataMigrationOptions(viewModelFacade);

            // A null FolderId makes this cast throw InvalidOperationException; the RequiredField
            // attribute marks the folder as a field the form requires.
            options.ImportFolder = new Folder() { Id = (int)FolderId };
               
            return options;
        }

    }
}
