/*
 * Describes how libraries are imported in a data migration. The item builds an options form bound
 * to itself, with a folder picker limited to library folders and, for BX3 migrations only, a
 * prefix text field. It later turns the chosen values into migration options and a BX3 migrator.
 * The form fills FolderId and the prefix before CreateDataMigrationOptions reads them. The prefix
 * is stored on the passed-in GeneralDataMigrationSettings, not on the item.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class LibraryDataMigrationItem : DataMigrationItem<Library>
{
    public GeneralDataMigrationSettings ImportSettings { get; }

    public LibraryDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
        // Turns off parallel running for libraries; CreateDataMigrationOptions copies this flag
        // into the options explicitly.
        RunInParallel = false;
    }

    [RequiredField] public int? FolderId { get; set; }

    /// <summary>
    /// Reads and writes through to ImportSettings, so a value typed into the form ends up on the
    /// shared settings object; at most four characters.
    /// </summary>
    [MaxLength(4)]
    public string? PrefixExtraInformation
    {
        get => ImportSettings.PrefixExtraInformation;
        set => ImportSettings.PrefixExtraInformation = value;
    }

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<LibraryDataMigrationItem>(null)
        {
            Entity = this
        };

        var gridContextList = await viewModel.ApiClient.GetListObjects<ListFolder>(null);

        var treeFolderGrid = viewModel.GridContextBuilder.CreateTreeContext(gridContextList)
            .WithLookupValueMember(x => x.Id);

        // Only folders whose DomainTypeName equals "Library" are offered in the tree lookup.
        treeFolderGrid.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(Library));

        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, treeFolderGrid, DisplayWidth.Width300, id =>
        {
            FolderId = id;
            return Task.FromResult(FolderId);
        });

        // Migration types are matched by Name, so the prefix field appears only for a BX3
        // migration.
        if (migrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            ctx.AddFieldText(BestmixToken.UiLabel_PrefixExtraInformation, x => x.PrefixExtraInformation, DisplayWidth.Width150);
        }

        return ctx;
    }

    protected override IDataMigrator<Library> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            return new BX3LibraryDataMigrator(viewModelFacade);
        }

        // Any migration type other than BX3 has no migrator here and throws.
        throw new System.NotImplementedException("Migration type is not yet implemented");
    }

    protected override IDataMigrationOptions<Library> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        var dataMigrationOption = base.CreateDataMigrationOptions(viewModelFacade);
        // A folder must have been chosen by now, because Value throws InvalidOperationException on
        // a null FolderId.
        dataMigrationOption.ImportFolder = new Folder { Id = FolderId!.Value };
        dataMigrationOption.Prefixes = new List<string>
        {
            PrefixExtraInformation
        };
        dataMigrationOption.RunInParallel = RunInParallel;

        return dataMigrationOption;
    }
}
