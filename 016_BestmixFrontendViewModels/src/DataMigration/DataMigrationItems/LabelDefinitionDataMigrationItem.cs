/*
 * Collects a site, a label-definition folder and a declaration set in a form and turns them into
 * options for the BX3 label definition migrator. CreateImportOptionsContext loads the three lists
 * through the API client and binds each lookup to one of the three properties through a callback
 * that stores the chosen id. CreateDataMigrator and CreateDataMigrationOptions supply the migrator
 * and its options to the base class. The options read FolderId.Value, so a folder must be chosen
 * before the run.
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
    public class LabelDefinitionDataMigrationItem : DataMigrationItem<LabelDefinition>
    {
        [RequiredField]
        public int? SiteId { get; set; }

        [RequiredField]
        public int? FolderId { get; set; }

        [RequiredField]
        public int? DeclarationSetId { get; set; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            var context = new NorrorelFormContext<LabelDefinitionDataMigrationItem>()
            {
                Entity = this
            };

            var sites = await viewModel.ApiClient.GetListObjects<ListSite>();
            var siteCtx = viewModel.GridContextBuilder.CreateTreeContext(sites).WithLookupValueMember(x => x.Id);
            // Hides the site with id -1 from the lookup, while the tree still receives the full
            // list.
            siteCtx.FixedFilter = new NorrorelFilter<ListSite>(x => x.Id, NorrorelFilterOperator.NotEqualTo, -1);
            
            // The callback writes the picked id into SiteId; the attached command opens a dialog
            // with information about the site field.
            context.AddFieldLookupedit(
                    TranslateTokens.BestmixToken.Field_Site,
                    x => x.SiteId,
                    siteCtx,
                    DisplayWidth.W300,
                    (id) => Task.FromResult(SiteId = id)).WithInformationTokenDialogCommand(
                        FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.Import, 
                        TranslateTokens.BestmixToken.Tooltip_FieldInformation.WithParams(BestmixDomainType.Site.TranslateToken), TranslateTokens.BestmixToken.UiLabel_DataMigration_SiteInformation, viewModel));

            
            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderCtx = viewModel.GridContextBuilder.CreateTreeContext(folders).WithLookupValueMember(x => x.Id);
            // A Contains filter on DomainTypeName offers only folders whose type name includes
            // "LabelDefinition".
            folderCtx.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Contains, nameof(LabelDefinition));

            context.AddFieldLookupedit<int?>(
                NorrorelTranslateToken.Field_Folder,
                x => x.FolderId,
                folderCtx,
                DisplayWidth.W300,
                (id) => Task.FromResult(FolderId = id));

            var declarationSets = await viewModel.ApiClient.GetListObjects<ListDeclarationSet>();
            // Declaration sets use a flat lookup rather than a tree and have no fixed filter.
            var declarationSetCtx = viewModel.GridContextBuilder.CreateLookupEditContext(declarationSets).WithLookupValueMember(x => x.Id);
            context.AddFieldLookupedit<int?>(
                TranslateTokens.BestmixToken.Field_DeclarationSet,
                x => x.DeclarationSetId,
                declarationSetCtx,
                DisplayWidth.W300,
                (id) => Task.FromResult(DeclarationSetId = id));
            return context;
        }

        protected override IDataMigrator<LabelDefinition> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3LabelDefinitionDataMigrator(viewModelFacade);
        }

        protected override IDataMigrationOptions<LabelDefinition> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            // Base options come first; the lines after override folder, ids and site.
            var dataMigrationOptions = base.CreateDataMigrationOptions(viewModelFacade);
            // FolderId.Value throws InvalidOperationException if no folder was chosen; the folder
            // carries only its id.
            dataMigrationOptions.ImportFolder = new Folder()
            {
                Id = FolderId.Value
            };
            // A fresh list holds at most the one declaration set id: DeclarationSetId 12 gives Ids
            // [12], and null gives an empty list.
            dataMigrationOptions.Ids = [];
            if (DeclarationSetId.HasValue)
            {
                dataMigrationOptions.Ids.Add(DeclarationSetId.Value);
            }
            // Passed through as is, so a null site stays null in the options.
            dataMigrationOptions.SiteId = SiteId;            
            return dataMigrationOptions;
        }
    }
}
