/*
 * Runs the BX3 product master migrator for a single chosen site and labels the entry with the
 * declaration-selection text. The form has one required site lookup, and the chosen id is stored
 * in SiteId by the lookup callback. The constructor turns parallel running off. When options are
 * built, the code clears the id list, copies the site and that parallel flag, and sets a single
 * switch to true.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Bestmix.Business;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class LabelDefinitionSettingsDataMigrationItem : DataMigrationItem<ProductMaster>
    {
        [RequiredField]
        public int? SiteId { get; set; }

        public LabelDefinitionSettingsDataMigrationItem()
        {
            // The options builder copies RunInParallel, so the migrator gets false unless the flag
            // is changed after construction.
            RunInParallel = false;
            Description = TranslateTokens.BestmixToken.UiLabel_DeclarationSelection;
        }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var context = new NorrorelFormContext<LabelDefinitionSettingsDataMigrationItem>()
            {
                Entity = this
            };

            var sites = await viewModel.ApiClient.GetListObjects<ListSite>();
            var siteCtx = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
            // Hides the site with id -1 from the lookup.
            siteCtx.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqualTo, -1);

            // The callback stores the picked id in SiteId; the attached command opens the site
            // information dialog.
            context.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_Site,
                    x => x.SiteId,
                    siteCtx,
                    DisplayWidth.W300,
                    (id) => Task.FromResult(SiteId = id)).WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import,
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken), TranslateTokens.BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));


            return context;
        }

        protected override IDataMigrator<ProductMaster> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3ProductMasterDataMigrator(viewModelFacade);
        }

        protected override IDataMigrationOptions<ProductMaster> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
            // Replaces any ids from the base options with an empty list.
            dataMigrationOptions.Ids = [];
            dataMigrationOptions.SiteId = SiteId;
            // Passes on the flag, which is false from the constructor unless it was changed later.
            dataMigrationOptions.RunInParallel = RunInParallel;
            // Switches becomes a one-element list holding true, replacing whatever the base
            // options held.
            dataMigrationOptions.Switches = [true];
            return dataMigrationOptions;
        }
    }
}
