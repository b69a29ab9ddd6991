/*
 * Migrates BX3 unit systems with their descriptions and nutrient rows, loaded in three concurrent
 * queries, and attaches the children to each unit system by its Id before importing. Afterwards it
 * clears the API client's cache and reads the unit system list back, so the working data set can
 * point at the first unit system.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Norrorel.Framework.Core;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3UnitSystemDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<UnitSystem, BX3UnitSystem>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<UnitSystem> options)
    {
        var getUnitSystemsTask = ExportFromSQL<BX3UnitSystem>(BX3SQL.BX3UnitSystem);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3UnitSystemDescription);
        var getUnitSystemNutrientsTask = ExportFromSQL<BX3UnitSystemNutrient>(BX3SQL.BX3UnitSystemNutrient);

        await Task.WhenAll(getUnitSystemsTask, getDescriptionsTask, getUnitSystemNutrientsTask);

        var unitSystems = await getUnitSystemsTask;
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
        // Nutrient rows are keyed by their Id field and matched against the unit system Id,
        // whereas descriptions use IdOfParent.
        var unitSystemNutrientsById = (await getUnitSystemNutrientsTask).ToLookup(x => x.Id);

        foreach (var unitSystem in unitSystems)
        {
            unitSystem.Descriptions = descriptionsById.GetValueOrEmpty(unitSystem.Id).ToList();
            unitSystem.UnitSystemNutrients = unitSystemNutrientsById.GetValueOrEmpty(unitSystem.Id).ToList();
        }

        await ImportInBestmix(unitSystems, options);

        // purge cache
        ImportSettings.Bx3MigrationApiClient.InvalidateAllCache();

        // select default unit system
        var firstUnitSystem = (await ImportSettings.Bx3MigrationApiClient.GetListObjects<ListUnitSystem>()).FirstOrDefault();
        var workingDataSet = new WorkingDataSet(ImportSettings.ClientContext);
        // If the list comes back empty, FirstOrDefault yields null, so the unit system id is set
        // to null.
        workingDataSet.UnitSystemId = firstUnitSystem?.Id;
    }
}
