/*
 * Lets the user choose a target folder for layout components and runs the BX3 layout component
 * migrator into it. The form offers only folders whose domain type name contains
 * "LayoutComponent", and the lookup callback stores the chosen id in FolderId. When options are
 * built, the base options get that folder as the import folder. The run relies on FolderId being
 * set by then.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Builders;
using TranslateTokens = Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class LayoutComponentDataMigrationItem : DataMigrationItem<LayoutComponent>
    {
        public GeneralDataMigrationSettings ImportSettings { get; }

        [RequiredField]
        public int? FolderId { get; set; }

        public LayoutComponentDataMigrationItem()
        {
            // The entry shows the text label rather than a layout-component name.
            Description = TranslateTokens.BestmixToken.UiLabel_Text;
        }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var context = new NorrorelFormContext<LayoutComponentDataMigrationItem>()
            {
                Entity = this
            };
            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderCtx = viewModel.GridContextBuilder.CreateTreeContext(folders).WithLookupValueMember(x => x.Id);
            // A Contains filter on DomainTypeName keeps only folders whose type name includes
            // "LayoutComponent".
            folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Contains, nameof(LayoutComponent));

            // The callback stores the picked id in FolderId, the property the options read.
            context.AddFieldLookupedit<int?>(
                NorrorelTranslateToken.Field_Folder,
                x => x.FolderId,
                folderCtx,
                DisplayWidth.W300,
                (id) => Task.FromResult(FolderId = id));
            return context;
        }

        protected override IDataMigrator<LayoutComponent> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3LayoutComponentDataMigrator(viewModelFacade);
        }

        protected override IDataMigrationOptions<LayoutComponent> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);            
            // FolderId.Value throws InvalidOperationException if no folder was chosen; the folder
            // sent carries only its id.
            dataMigrationOptions.ImportFolder = new Folder()
            {
                Id = FolderId.Value
            };
            return dataMigrationOptions;
        }
    }
}
