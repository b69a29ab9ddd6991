/*
 * Offers units as a migration item. It builds the import-options form where the user picks a
 * target folder and, for BX3 migrations, three base unit codes, and then turns those choices into
 * migration options and a BX3 migrator. The three code properties store nothing on this item: they
 * read and write the GeneralDataMigrationSettings object passed to the constructor. Edits made in
 * the form therefore land in that object. A folder must be chosen before
 * CreateDataMigrationOptions runs, because that method casts FolderId to int.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class UnitDataMigrationItem : DataMigrationItem<Unit>
    {
        public UnitDataMigrationItem(GeneralDataMigrationSettings importSettings)
        {
            // Turns off batched and parallel running for this item.
            RunInBatches = false;
            RunInParallel = false;
            ImportSettings = importSettings;
        }

        public GeneralDataMigrationSettings ImportSettings { get; }

        [RequiredField]
        public int? FolderId { get; set; }

        /// <summary>
        /// Reads and writes go straight to ImportSettings, so the value lives in the shared
        /// settings object.
        /// </summary>
        [MaxLength(16)]
        public string WeightBaseUnitCode { get => ImportSettings.WeightBaseUnitCode; set => ImportSettings.WeightBaseUnitCode = value; }
        [MaxLength(16)]
        public string OtherBaseUnitCode { get => ImportSettings.OtherBaseUnitCode; set => ImportSettings.OtherBaseUnitCode = value; }
        [MaxLength(16)]
        public string CurrencyBaseUnitCode { get => ImportSettings.CurrencyBaseUnitCode; set => ImportSettings.CurrencyBaseUnitCode = value; }

        public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
        {
            NorrorelFormContext<UnitDataMigrationItem> ctx = new() { Entity = this };
            // All folders are loaded from the API each time the form is built.
            IList<ListFolder> folderLookupValues = await viewModel.ApiClient.GetListObjects<ListFolder>();
            NorrorelGridContext<ListFolder> folderLookupGridContext = viewModel.GridContextBuilder.CreateTreeContext(folderLookupValues).WithLookupValueMember(x => x.Id);
            // Limits the folder tree to entries whose DomainTypeName equals "Unit", so only unit
            // folders can be picked.
            folderLookupGridContext.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName, NorrorelFilterOperator.Equal, nameof(Unit));
            // The callback stores the picked id in FolderId and finishes synchronously through
            // Task.FromResult.
            ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, folderLookupGridContext, DisplayWidth.Medium, id => Task.FromResult(FolderId = id));
            // The base unit codes are asked for only in BX3 migrations, where each one is
            // required.
            if (migrationType == BestmixMigrationType.MigrationFromBX3)
            {
                ctx.AddFieldText(BestmixToken.UiLabel_WeightBaseUnitCode, x => x.WeightBaseUnitCode, DisplayWidth.Short).WithIsRequired();
                ctx.AddFieldText(BestmixToken.UiLabel_OtherBaseUnitCode, x => x.OtherBaseUnitCode, DisplayWidth.Short).WithIsRequired();
                ctx.AddFieldText(BestmixToken.UiLabel_CurrencyBaseUnitCode, x => x.CurrencyBaseUnitCode, DisplayWidth.Short).WithIsRequired();
            }
            return ctx;
        }

        protected override IDataMigrator<Unit> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            // Migration types are compared by Name, and any type other than BX3 throws
            // NotImplementedException.
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                return new BX3UnitDataMigrator(viewModelFacade);
            }
            throw new NotImplementedException("Migration type is not yet implemented");
        }

        protected override IDataMigrationOptions<Unit> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
        {
            var result = base.CreateDataMigrationOptions(viewModelFacade);
            // Casting a null FolderId to int throws InvalidOperationException, so the folder must
            // already be set.
            result.ImportFolder = new Folder { Id = (int)FolderId! };
            // The codes go in a fixed order: weight, other, currency. The ! operators do no null
            // check, so a missing code is stored as null.
            result.Codes = [WeightBaseUnitCode!, OtherBaseUnitCode!, CurrencyBaseUnitCode!];
            return result;
        }
    }
}
