/*
 * Offers users as a migration item that overrides only the migrator choice. It returns a BX3
 * migrator when the facade's migration type name matches BX3, and otherwise it throws
 * NotImplementedException.
 */
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems
{
    public class UserDataMigrationItem : DataMigrationItem<User>
    {
        protected override IDataMigrator<User> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
        {
            if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
            {
                return new BX3UserDataMigrator(viewModelFacade);
            }
            throw new NotImplementedException("Migration type is not yet implemented");
        }
    }
}
