/*
 * Configures the import of nutrient selection tables, with behaviour that depends on the migration
 * type. For a BX3 migration, the options form shows a folder lookup limited to
 * nutrient-selection-table folders, and the options carry that folder. For any other type the form
 * stays empty, no folder is set on the options, and CreateDataMigrator throws
 * NotImplementedException. The folder-selection grid is returned as a new, empty grid context of
 * FolderSelectedValueWrapper.
 */
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Dtos.ImportSettings;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class NutrientSelectionTableDataMigrationItem : DataMigrationItem<NutrientSelectionTable>
{
    public GeneralDataMigrationSettings ImportSettings { get; }

    public NutrientSelectionTableDataMigrationItem(GeneralDataMigrationSettings importSettings)
    {
        ImportSettings = importSettings;
    }

    [RequiredField] public int? FolderId { get; set; }

    public NorrorelObservableCollection<FolderSelectedValueWrapper> NutrientSelectionTableFolderSelectedValues { get; set; } = new();

    public override async Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        var ctx = new NorrorelFormContext<NutrientSelectionTableDataMigrationItem>(null)
        {
            Entity = this
        };

        // Returns before any folder data is loaded, so non-BX3 migrations get a form with no
        // fields.
        if (migrationType.Name != BestmixMigrationType.MigrationFromBX3.Name)
        {
            return ctx;
        }

        var gridContextList = await viewModel.ApiClient.GetListObjects<ListFolder>(null);

        var treeFolderGrid = viewModel.GridContextBuilder.CreateTreeContext(gridContextList)
            .WithLookupValueMember(x => x.Id);

        treeFolderGrid.FixedFilter = new NorrorelFilter<ListFolder>(x => x.DomainTypeName,
            NorrorelFilterOperator.Equal, nameof(NutrientSelectionTable));

        ctx.AddFieldLookupedit(NorrorelTranslateToken.Field_Folder, x => x.FolderId, treeFolderGrid, DisplayWidth.Width300, id =>
        {
            FolderId = id;
            return Task.FromResult(FolderId);
        });

        return ctx;
    }

    public override Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
    {
        // Wraps a fresh grid context in an already completed task. The cast to the interface makes
        // Task.FromResult produce Task<INorrorelGridContext>.
        return Task.FromResult((INorrorelGridContext)new NorrorelGridContext<FolderSelectedValueWrapper>());
    }

    protected override IDataMigrator<NutrientSelectionTable> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            return new BX3NutrientSelectionTableDataMigrator(viewModelFacade);
        }

        throw new System.NotImplementedException("Migration type is not yet implemented");
    }

    protected override IDataMigrationOptions<NutrientSelectionTable> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
    {
        // Builds the options directly instead of calling the base method, copying only the batch
        // and parallel flags from this item.
        var dataMigrationOption = new DataMigrationOptions<NutrientSelectionTable>()
        {
            RunInBatches = RunInBatches,
            RunInParallel = RunInParallel
        };

        // Only BX3 reads FolderId, so other types need no folder; for BX3, a null FolderId makes
        // Value throw.
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            dataMigrationOption.ImportFolder = new Folder { Id = FolderId!.Value };
        }

        return dataMigrationOption;
    }
}
