/*
 * Collects a target folder for imported servings and an optional folder for their portions, and
 * hands both to the BX3 serving migrator through the migration options. The folder list is fetched
 * once and feeds two separate tree lookups, each filtered to a different domain type. Their
 * callbacks write into FolderId and PortionFolderId on this instance, and
 * CreateDataMigrationOptions reads those values afterwards.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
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

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class ServingDataMigrationItem : DataMigrationItem<Serving>
    {
        [RequiredField]
        public int? FolderId { get; set; }

        /// <summary>
        /// Optional, unlike FolderId, so it may still be null when the options are built.
        /// </summary>
        public int? PortionFolderId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var ctx = new NorrorelFormContext<ServingDataMigrationItem> { Entity = this };

            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderContext = viewModel.GridContextBuilder.CreateTreeContext(folders)
                .WithLookupValueMember(x => x.Id);

            folderContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualsTo, nameof(Serving));
            ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderContext, DisplayWidth.px300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            });

            // Reuses the folder list fetched above, but needs its own tree context because each
            // lookup carries its own fixed filter.
            var portionFolderContext = viewModel.GridContextBuilder.CreateTreeContext(folders)
                .WithLookupValueMember(x => x.Id);
            // Only folders whose domain type name is "Portion" are offered here.
            portionFolderContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualsTo, nameof(Portion));
            ctx.AddFieldLookupedit(BestmixToken.UiLabel_PortionFolder, x => x.PortionFolderId, portionFolderContext, DisplayWidth.px300, id =>
            {
                PortionFolderId = id;
                return Task.FromResult(PortionFolderId);
            });

            return ctx;
        }

        protected override IDataMigrationOptions<Serving> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var options = base.CreateDataMigrationOptions(viewModelFacade);
            // Throws if FolderId was never set, because the int? cast needs a value.
            options.ImportFolder = new Folder { Id = (int)FolderId };
            // The portion folder travels as the only entry of the generic Ids list. If no portion
            // folder was chosen, that entry is null.
            options.Ids = new List<int?> { PortionFolderId };
            return options;
        }

        protected override IDataMigrator<Serving> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3ServingDataMigrator(viewModelFacade);
        }
    }
}
