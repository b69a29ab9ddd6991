/*
 * Describes one selectable data migration item: selection, related-selection, batching, parallel
 * and checkbox flags, two description tokens and an image. Initialize and two async factories, for
 * an import-options form and a folder-selection grid, all take a migration type, and the factories
 * also take the owning view model. DoDataMigration receives a DataMigrationViewModelFacade.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public interface IDataMigrationItem
{
    bool IsSelected { get; set; }

    bool IsRelatedSelected { get; set; }

    bool RunInBatches { get; set; }

    bool RunInParallel { get; set; }

    bool ShowCheckBox { get; set; }

    NorrorelTranslateToken Description { get; }

    NorrorelTranslateToken ExtendedDescription { get; }

    NorrorelImage Image { get; }

    void Initialize(BestmixMigrationType migrationType);

    Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType);

    Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType);

    Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade);
}
