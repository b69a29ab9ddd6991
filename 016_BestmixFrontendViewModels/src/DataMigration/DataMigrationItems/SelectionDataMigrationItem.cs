/*
 * Collects the options for importing selections: a target folder in every case, and a site only
 * when migrating from BX3. The form from CreateImportOptionsContext is bound to this instance, and
 * its lookups write the picked ids into FolderId and SiteId. CreateDataMigrationOptions then
 * copies those ids into the base options. Migration types are compared by Name, and only the BX3
 * type gets a migrator; any other type throws NotImplementedException when the migrator is
 * created.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class SelectionDataMigrationItem : DataMigrationItem<Selection>
    {
        /// <summary>
        /// Not marked required, because the site field appears only for BX3 migrations. For other
        /// types it stays null and is passed on as null.
        /// </summary>
        public int? SiteId { get; set; }

        [RequiredField]
        public int? FolderId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var ctx = new NorrorelFormContext<SelectionDataMigrationItem> { Entity = this };

            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderContext = viewModel.GridContextBuilder.CreateTreeContext(folders)
                .WithLookupValueMember(x => x.Id);

            // Restricts the folder tree to folders whose domain type name is "Selection".
            folderContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualsTo, nameof(Selection));
            ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderContext, DisplayWidth.px300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            });

            //Only for migration from BX3 we want to select site
            if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                // The site list is fetched only in this branch, so other migration types make one
                // fewer API call and show a form with no site field.
                var sites = await viewModel.ApiClient.GetListObjects<ListSite>();
                var siteContext = viewModel.GridContextBuilder.CreateTreeContext(sites)
                    .WithLookupValueMember(x => x.Id);
                siteContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqualsTo, -1);
                ctx.AddFieldLookupedit(BestmixToken.Field_Site, x => x.SiteId, siteContext, DisplayWidth.px300, id =>
                {
                    SiteId = id;
                    return Task.FromResult(SiteId);
                })
                .WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken),
                BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));
            }

            return ctx;
        }

        protected override IDataMigrator<Selection> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
                return new BX3SelectionDataMigrator(viewModelFacade);

            throw new NotImplementedException("Migration type is not yet implemented");
        }

        protected override IDataMigrationOptions<Selection> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var options = base.CreateDataMigrationOptions(viewModelFacade);
            // FolderId is required and must be set before this runs, because casting a null int?
            // throws InvalidOperationException.
            options.ImportFolder = new Folder { Id = (int)FolderId };
            // SiteId may still be null here if the site field was not shown.
            options.SiteId = SiteId;
            return options;
        }
    }
}
