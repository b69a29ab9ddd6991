/*
 * Migrates BX3 units: the first three option codes go into the unit query as a quoted SQL list,
 * units and descriptions load concurrently, descriptions are attached by IdOfParent, and the units
 * are imported.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3UnitDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<Unit, BX3Unit>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<Unit> options)
    {
        // Reads exactly the first three codes; for example, kg, l and m become 'kg', 'l', 'm',
        // which replaces the <BaseUnits> placeholder in the query.
        var baseUnitsSqlList = string.Join(", ", $"'{EscapeSqlLiteral(options.Codes[0])}'", $"'{EscapeSqlLiteral(options.Codes[1])}'", $"'{EscapeSqlLiteral(options.Codes[2])}'");

        var getUnitsTask = ExportFromSQL<BX3Unit>(BX3SQL.BX3Unit.Replace("<BaseUnits>", baseUnitsSqlList));
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3UnitDescription);

        await Task.WhenAll(getUnitsTask, getDescriptionsTask);

        var units = await getUnitsTask;
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var unit in units)
        {
            unit.Descriptions = descriptionsById.GetValueOrEmpty(unit.Id).ToList();
        }

        await ImportInBestmix(units, options);
    }

    /// <summary>
    /// Doubles each single quote, so O'x becomes O''x and cannot end the literal early.
    /// </summary>
    private static string EscapeSqlLiteral(string value) => value?.Replace("'", "''");
}
