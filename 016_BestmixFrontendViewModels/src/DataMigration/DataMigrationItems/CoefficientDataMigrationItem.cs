/*
 * Implements IDataMigrationItem directly for coefficients instead of using the folder-based
 * generic base class. It offers no import choices: the options form has no fields and the folder
 * grid is empty. DoDataMigration creates a BX3 coefficient migrator from the facade and runs it
 * with default options, and Initialize leaves the item unchanged.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class CoefficientDataMigrationItem : IDataMigrationItem
{
  public bool IsSelected { get; set; }
  public bool IsRelatedSelected { get; set; }

  /// <summary>
  /// Description and ExtendedDescription return the same domain type token.
  /// </summary>
  public NorrorelTranslateToken Description => BestmixDomainType.Coefficient.TranslateToken;

  public NorrorelTranslateToken ExtendedDescription => BestmixDomainType.Coefficient.TranslateToken;

  public NorrorelImage Image => BestmixDomainType.Coefficient.Image;

  public Task<INorrorelFormContext> CreateImportOptionsContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
  {
    return Task.FromResult<INorrorelFormContext>(new NorrorelFormContext<CoefficientDataMigrationItem>(validationListener: null)
    {
      Entity = this,
    });
  }

  public Task<INorrorelGridContext> CreateImportOptionsFoldersSelectionContext(ViewModelBase viewModel, BestmixMigrationType migrationType)
  {
    // Typed over this item rather than over folders, and built with no rows, so no folder can be
    // chosen.
    return Task.FromResult<INorrorelGridContext>(new NorrorelGridContext<CoefficientDataMigrationItem>());
  }

  public async Task DoDataMigration(DataMigrationViewModelFacade viewModelFacade)
  {
    BX3CoefficientDataMigrator dataMigrator = new(viewModelFacade);
    // No folder, switches or other values are set here, so the migrator receives the options'
    // defaults.
    DataMigrationOptions<Coefficient> dataMigrationOptions = new()
    {

    };
    await dataMigrator.DoDataMigration(dataMigrationOptions);
  }

  public void Initialize(BestmixMigrationType migrationType)
  {

  }

  /// <summary>
  /// Both start true; callers can switch batching or parallel runs off through the setters.
  /// </summary>
  public bool RunInBatches { get; set; } = true;
  public bool RunInParallel { get; set; } = true;

  public bool ShowCheckBox { get; set; } = true;
}
