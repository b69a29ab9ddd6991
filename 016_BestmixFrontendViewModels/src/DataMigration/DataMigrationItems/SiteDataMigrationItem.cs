/*
 * Configures site imports in either a normal mode or a shadow-only mode, chosen at construction.
 * The mode decides both the form and the options. A normal BX3 migration shows and uses a folder
 * lookup, while shadow-only mode or any other migration type gets an empty form and no import
 * folder. The item always runs unbatched and sequentially, and only the BX3 type produces a
 * migrator.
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
    public class SiteDataMigrationItem : DataMigrationItem<Site>
    {
        /// <summary>
        /// Fixed for the item's lifetime; it selects the form layout and the options, and it is
        /// passed on as the options' only switch.
        /// </summary>
        readonly bool _onlyShadow;

        public SiteDataMigrationItem(bool onlyShadow = false)
        {
            _onlyShadow = onlyShadow;

            RunInBatches = false;
            RunInParallel = false;

            // Only shadow-only items get their own label; otherwise Description is not changed
            // here.
            if (_onlyShadow)
                Description = BestmixToken.UiLabel_ShadowSites;
        }

        [RequiredField]
        public int? FolderId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var ctx = new NorrorelFormContext<SiteDataMigrationItem> { Entity = this };

            // Returning the empty form here leaves FolderId null, which is why
            // CreateDataMigrationOptions skips the folder under the same condition.
            if (migrationType.Name != BestmixMigrationType.MigrationFromBX3.Name || _onlyShadow)
                return ctx;

            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderContext = viewModel.GridContextBuilder.CreateTreeContext(folders)
                .WithLookupValueMember(x => x.Id);

            folderContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.EqualsTo, nameof(Site));
            ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderContext, DisplayWidth.px300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            });

            return ctx;
        }

        protected override IDataMigrator<Site> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
                return new BX3SiteDataMigrator(viewModelFacade);

            throw new NotImplementedException("Migration type is not yet implemented");
        }

        protected override IDataMigrationOptions<Site> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var options = new DataMigrationOptions<Site> { RunInBatches = RunInBatches, RunInParallel = RunInParallel, Switches = new List<bool> { _onlyShadow } };
            // Uses the same condition as the form check, so the cast below runs only when the
            // folder field was shown. For example, a shadow-only BX3 item leaves ImportFolder
            // unset.
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name && !_onlyShadow)
                options.ImportFolder = new Folder { Id = (int)FolderId };
            return options;
        }
    }
}
