/*
 * Migrates nutrient loss tables from BX3: tables, typed descriptions and loss values are queried
 * concurrently and matched to their table by Key rather than Id. The assembled tables are then
 * imported in one call.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DataMigration.Helpers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3NutrientLossTableDataMigrator : DataMigratorBase<NutrientLossTable, BX3NutrientLossTable>
    {
        public BX3NutrientLossTableDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<NutrientLossTable> options)
        {
            var getNutrientLossTablesTask = this.ExportFromSQL<BX3NutrientLossTable>(BX3SQL.BX3NutrientLossTable);
            var getDescriptionsTask = this.ExportFromSQL<BX3DescriptionWithType>(BX3SQL.BX3NutrientLossTableDescription);
            var getNutrientLossTableValuesTask = this.ExportFromSQL<BX3NutrientLossTableValue>(BX3SQL.BX3NutrientLossTableValues);
            await Task.WhenAll(getNutrientLossTablesTask, getDescriptionsTask, getNutrientLossTableValuesTask);
            var nutrientLossTables = await getNutrientLossTablesTask;
            var descriptions = await getDescriptionsTask;
            // Both child sets are grouped by Key, so a child row is attached only when its Key
            // equals its table's Key.
            var descriptionsById = descriptions.ToLookup(x => x.Key);
            var nutrientLossTableValues = await getNutrientLossTableValuesTask;
            var nutrientLossTableValuesById = nutrientLossTableValues.ToLookup(x => x.Key);

            foreach (var nutrientLossTable in nutrientLossTables)
            {
                // Descriptions arrive as BX3DescriptionWithType but the table holds
                // BX3Description, so each is copied into a new object; only Languagecode and
                // DescriptionShort carry over, and every other field of the new object keeps its
                // default.
                var descriptionsForNutrientTable = new List<BX3Description>();
                descriptionsById.GetValueOrEmpty(nutrientLossTable.Key).ToList().ForEach(description => {
                    descriptionsForNutrientTable.Add(new BX3Description() { Languagecode = description.Languagecode, DescriptionShort = description.DescriptionShort });
                });
                nutrientLossTable.Descriptions = descriptionsForNutrientTable;
                // Loss values are attached as read, without conversion, in query order for each
                // Key.
                nutrientLossTable.NutrientLosses = nutrientLossTableValuesById.GetValueOrEmpty(nutrientLossTable.Key).ToList();
            }

            await ImportInBestmix(nutrientLossTables, options);
        }
    }
}
