/*
 * Collects the target folder and, for food applications, an origin type code and parameter prefix
 * for a declaration set import, then turns them into migrator options. CreateImportOptionsContext
 * builds a form bound to this item. Its field edits write into FolderId and into the settings
 * object given to the constructor. CreateDataMigrationOptions later reads those values back, so
 * the form must be filled in before options are made.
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
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class DeclarationSetDataMigrationItem : DataMigrationItem<DeclarationSet>
    {
        public GeneralDataMigrationSettings ImportSettings { get; }

        /// <summary>
        /// True when the settings' application type name matches the food migration type's Name; it
        /// decides whether the origin fields appear on the form.
        /// </summary>
        bool _isFood
        {
            get { return ImportSettings.ApplicationTypeName == BestmixMigrationApplicationType.MigrationApplicationTypeFood.Name; }
        }

        /// <summary>
        /// Reads and writes straight through to the settings object, so an entered value is kept on
        /// that object rather than on this item.
        /// </summary>
        [MaxLength(16)]
        public string OriginTypeCode

        {
            get { return ImportSettings.OriginTypeCode; }
            set { ImportSettings.OriginTypeCode = value; }
        }

        [MaxLength(4)]
        public string PrefixOriginParameter

        {
            get { return ImportSettings.PrefixOriginParameter; }
            set { ImportSettings.PrefixOriginParameter = value; }
        }

        [RequiredField]
        public int? FolderId { get; set; }

        public DeclarationSetDataMigrationItem(GeneralDataMigrationSettings importSettings)
        {
            ImportSettings = importSettings;
        }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<DeclarationSetDataMigrationItem> context = new NorrorelFormContext<DeclarationSetDataMigrationItem>()
            {
                Entity = this,
            };

            // All folders are loaded; the fixed filter below narrows the tree to those whose
            // DomainTypeName is DeclarationSet.
            var folders = await viewModel.ApiClient.GetListObjects<ListFolder>();
            var folderSelector = viewModel.GridContextBuilder.CreateTreeContext<ListFolder>(folders,
                null, null, true)
            .WithLookupValueMember(x => x.Id);
            folderSelector.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.IsEqual, typeof(DeclarationSet).Name);
            // The callback stores the picked folder id on this item, which is also the form's
            // entity, and hands the same value back to the form.
            context.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderSelector, DisplayWidth.x300, id =>
            {
                FolderId = id;
                return Task.FromResult(FolderId);
            }
            );



            if (_isFood)
            {
                context.AddFieldText(BestmixToken.UiLabel_DataMigration_OriginTypeCode, x => x.OriginTypeCode)
                    .WithIsRequired(true);
                context.AddFieldText(BestmixToken.UiLabel_PrefixOriginParameter, x => x.PrefixOriginParameter);
            }

            return context;
        }


        protected override IDataMigrator<DeclarationSet> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            return new BX3DeclarationSetDataMigrator(viewModelFacade);
        }


        protected override IDataMigrationOptions<DeclarationSet> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            IDataMigrationOptions<DeclarationSet> options = base.CreateDataMigrationOptions(viewModelFacade);

            // FolderId must hold a value here, since casting a null int? throws
            // InvalidOperationException.
            options.ImportFolder = new Folder() { Id = (int)FolderId };
            // Codes and Prefixes each get one entry read from the settings, even when the food
            // fields were hidden, so for other application types they carry whatever the settings
            // already held.
            options.Codes= new List<string>() { OriginTypeCode };
            options.Prefixes = new List<string>() { PrefixOriginParameter };

                return options;
        }

    }
}
