/*
 * Collects the target site for importing recipe production properties and passes it to the BX3
 * production-property migrator, together with the item's batching and parallel flags. The
 * constructor makes the item run sequentially and sets its label. The form built by
 * CreateImportOptionsContext has only a site lookup, which writes the chosen id back into SiteId
 * for CreateDataMigrationOptions to read.
 */
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class RecipeProductionPropertyDataMigrationItem : DataMigrationItem<RecipeProductionProperty>
    {
        [RequiredField]
        public int? SiteId { get; set; }

        public GeneralDataMigrationSettings ImportSettings { get; }

        public RecipeProductionPropertyDataMigrationItem(GeneralDataMigrationSettings importSettings)
        {
            ImportSettings = importSettings;

            // Forcing sequential running here also reaches the options, because
            // CreateDataMigrationOptions copies RunInParallel into them.
            RunInParallel = false;

            Description = BestmixToken.Uilabel_RecipeProductionParameter;
        }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var ctx = new NorrorelFormContext<RecipeProductionPropertyDataMigrationItem> { Entity = this };

            var sites = await viewModel.ApiClient.GetListObjects<ListSite>();
            var siteContext = viewModel.GridContextBuilder.CreateTreeContext(sites)
                .WithLookupValueMember(x => x.Id);
            // Leaves the site entry with Id -1 out of the lookup.
            siteContext.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqualsTo, -1);
            ctx.AddFieldLookupedit(BestmixToken.Field_Site, x => x.SiteId, siteContext, Norrorel.Framework.Enums.DisplayWidth.px300, id =>
            {
                // The callback stores the picked id on this instance and returns it as an already
                // completed task, so nothing asynchronous happens when a site is chosen.
                SiteId = id;
                return Task.FromResult(SiteId);
            })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(Norrorel.Framework.NorrorelEnums.NorrorelImage.Import, 
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken), BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));
            return ctx;
        }

        protected override IDataMigrator<RecipeProductionProperty> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3RecipeProductionPropertyDataMigrator(viewModelFacade);
        }

        protected override IDataMigrationOptions<RecipeProductionProperty> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            // Builds new options instead of calling the base version, so only the site and the two
            // run flags are set. No import folder is given, and SiteId is passed on even if it is
            // still null.
            return new DataMigrationOptions<RecipeProductionProperty> 
            { 
                SiteId = SiteId,
                RunInBatches = RunInBatches, 
                RunInParallel = RunInParallel
            };
        }
    }
}
