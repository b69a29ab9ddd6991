/*
 * Collects the target folder and site for importing recipe price lists and turns them into
 * migration options. CreateImportOptionsContext builds a form bound to this instance, and its two
 * lookup fields write the user's choices straight back into FolderId and SiteId.
 * CreateDataMigrationOptions later reads those values, so the form must be filled in before
 * options are created. The migrator is the BX3 price-list migrator for every migration type.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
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
    public class RecipePricelistDataMigrationItem : DataMigrationItem<RecipePricelist>
    {
        [RequiredField]
        public int? FolderId { get; set; }

        [RequiredField]
        public int? SiteId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            // Binding the form to this instance is what lets the lookup callbacks below store the
            // chosen ids in the properties that CreateDataMigrationOptions reads.
            var ctx = new NorrorelFormContext<RecipePricelistDataMigrationItem>() { Entity = this };

            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderContext = viewModel.GridContextBuilder.CreateTreeContext(folders)
                .WithLookupValueMember(x => x.Id);

            // Only folders whose domain type name equals "RecipePricelist" are offered, so
            // imported price lists cannot be placed in a folder meant for another type.
            folderContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualsTo, nameof(RecipePricelist));
            ctx.AddFieldLookupedit(Norrorel.Framework.NorrorelEnums.NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderContext, Norrorel.Framework.Enums.DisplayWidth.px300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            });

            var sites = await viewModel.ApiClient.GetListObjects<ListSite>();
            var siteContext = viewModel.GridContextBuilder.CreateTreeContext(sites)
                .WithLookupValueMember(x => x.Id);
            // Leaves the site entry whose Id is -1 out of the choices.
            siteContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqualsTo, -1);
            ctx.AddFieldLookupedit(BestmixToken.Field_Site, x => x.SiteId, siteContext, Norrorel.Framework.Enums.DisplayWidth.px300, id =>
            {
                SiteId = id;
                return Task.FromResult(SiteId);
            })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.Import, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken), BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));

            return ctx;
        }

        protected override IDataMigrator<RecipePricelist> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3RecipePricelistDataMigrator(viewModelFacade);
        }

        protected override IDataMigrationOptions<RecipePricelist> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            // Starts from the base options and overrides only the folder and the site, so every
            // other setting comes from the base item.
            var options = base.CreateDataMigrationOptions(viewModelFacade);
            // FolderId must hold a value here, because casting a null int? throws
            // InvalidOperationException.
            options.ImportFolder = new Folder { Id = (int)FolderId };
            options.SiteId = SiteId;
            return options;
        }
    }
}
