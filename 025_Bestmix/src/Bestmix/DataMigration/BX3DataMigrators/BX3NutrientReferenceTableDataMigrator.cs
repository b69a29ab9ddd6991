/*
 * Migrates nutrient reference tables from BX3: tables, their descriptions and their nutrient
 * references are queried concurrently, and each child set is attached to its table. All tables are
 * then imported in one call.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3NutrientReferenceTableDataMigrator : DataMigratorBase<NutrientReferenceTable, BX3NutrientReferenceTable>
    {
        public BX3NutrientReferenceTableDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<NutrientReferenceTable> options)
        {
            var getNutrientReferenceTablesTask = this.ExportFromSQL<BX3NutrientReferenceTable>(BX3SQL.BX3NutrientReferenceTable);
            var getDescriptionsTask = this.ExportFromSQL<BX3Description>(BX3SQL.BX3NutrientReferenceTableDescription);
            var getNutrientReferenceTableNutrientsTask = this.ExportFromSQL<BX3NutrientReference>(BX3SQL.BX3NutrientReferenceTableNutrients);
            await Task.WhenAll(getNutrientReferenceTablesTask, getDescriptionsTask, getNutrientReferenceTableNutrientsTask);
            var nutrientReferenceTables = await getNutrientReferenceTablesTask;
            var descriptions = await getDescriptionsTask;
            // Descriptions match a table through IdOfParent, while nutrient reference rows match
            // through their own Id, which must equal the table Id.
            var descriptionsById = descriptions.ToLookup(x => x.IdOfParent);
            var nutrientReferenceTablesNutrients = await getNutrientReferenceTableNutrientsTask;
            var nutrientReferenceTablesNutrientsById = nutrientReferenceTablesNutrients.ToLookup(x => x.Id);

            foreach (var nutrientReferenceTable in nutrientReferenceTables)
            {
                // Each table gets fresh lists; for example, three reference rows with Id 12 become
                // the NutrientReferences of table 12, in query order, and a row whose Id matches
                // no table is never attached.
                nutrientReferenceTable.Descriptions = descriptionsById.GetValueOrEmpty(nutrientReferenceTable.Id).ToList();
                nutrientReferenceTable.NutrientReferences =
                    nutrientReferenceTablesNutrientsById.GetValueOrEmpty(nutrientReferenceTable.Id).ToList();
            }

            await ImportInBestmix(nutrientReferenceTables, options);
        }
    }
}
