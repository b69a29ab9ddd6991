/*
 * Sets up animal type migration. It carries an on/off flag from the constructor into the migration
 * options as their single switch.
 */
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class AnimalTypeDataMigrationItem : DataMigrationItem<AnimalType> 
{
  private readonly bool _swing;

  public AnimalTypeDataMigrationItem(bool swing = false)
  {
    _swing = swing;
    // Only the switched variant replaces the description with an explanatory label.
    if (_swing)
    {
      Description = BestmixToken.UiLabel_DataMigration_AnimalTypeSwingInformation;
    }
  }

  protected override IDataMigrator<AnimalType> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
  {
    return new BX3AnimalTypeDataMigrator(viewModelFacade);
  }

  protected override IDataMigrationOptions<AnimalType> CreateDataMigrationOptions(DataMigrationViewModelFacade viewModelFacade)
  {
    IDataMigrationOptions<AnimalType> options = base.CreateDataMigrationOptions( viewModelFacade );
    // A one-element list holding the constructor flag, which is false unless it was passed.
    options.Switches = [ _swing ];
    return options;
  }
}
