/*
 * Sets up the nutrient import, which adds no options form of its own. It turns off parallel
 * running and creates a BX3 migrator, throwing NotImplementedException for any other migration
 * type.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration;
using Bestmix.DataMigration.BX3DataMigrators;

namespace Bestmix.Frontend.ViewModels.DataMigration.DataMigrationItems;

public class NutrientDataMigrationItem : DataMigrationItem<Nutrient>
{
    public NutrientDataMigrationItem()
    {
        RunInParallel = false;
    }

    protected override IDataMigrator<Nutrient> CreateDataMigrator(DataMigrationViewModelFacade viewModelFacade)
    {
        if (viewModelFacade.MigrationType.Name == BestmixMigrationType.MigrationFromBX3.Name)
        {
            return new BX3NutrientDataMigrator(viewModelFacade);
        }

        throw new System.NotImplementedException("Migration type is not yet implemented");
    }
}
