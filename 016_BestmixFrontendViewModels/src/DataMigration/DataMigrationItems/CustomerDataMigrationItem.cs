/*
 * Supplies the customer migrator for the generic pipeline and supports only the BX3 migration
 * type.
 */
using System;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class CustomerDataMigrationItem : DataMigrationItem<Customer>
{
  protected override IDataMigrator<Customer> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
  {
    // Types are compared by Name, not by reference. Any other type throws NotImplementedException.
    if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
    {
      return new BX3CustomerDataMigrator(viewModelFacade);
    }

    throw new NotImplementedException("Migration type is not yet implemented");
  }
}
