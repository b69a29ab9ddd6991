/*
 * Migrates BX3 nutrients: it reads nutrients, their descriptions and their sums concurrently, and
 * attaches descriptions (by IdOfParent) and sums (by Id) to each nutrient. It then imports them in
 * three passes, grouped by the type GetBX3Type maps each NutrValueType to.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DataMigration.Helpers;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3NutrientDataMigrator : DataMigratorBase<Nutrient, BX3Nutrient>
    {
        public BX3NutrientDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<Nutrient> options)
        {
            var getNutrsTask = this.ExportFromSQL<BX3Nutrient>(BX3SQL.BX3Nutrient);
            var getDescriptionsTask = this.ExportFromSQL<BX3DeclarationDescription>(BX3SQL.BX3NutrientDescription);
            var getSumsTask = this.ExportFromSQL<BX3NutrientSums>(BX3SQL.BX3NutrientSums);
            await Task.WhenAll(getNutrsTask, getDescriptionsTask, getSumsTask);
            var nutrients = await getNutrsTask;
            var descriptions = await getDescriptionsTask;
            var descriptionsById = descriptions.ToLookup(x => x.IdOfParent);
            var sums = await getSumsTask;
            var sumsById = sums.ToLookup(x => x.Id);

            foreach (var nutr in nutrients)
            {
                nutr.NutrientDescriptions = descriptionsById.GetValueOrEmpty(nutr.Id).ToList();
                nutr.Sums = sumsById.GetValueOrEmpty(nutr.Id).ToList();
            }

            // The passes run in sequence, quantitative first, then sum, then ratio, and each is
            // awaited before the next starts; a nutrient whose mapped type is none of these three
            // is not imported at all.
            await ImportInBestmix(nutrients.Where(nutr => NutrientTypeHelper.GetBX3Type(nutr.NutrValueType) == BestmixNutrientType.QuantitativeNutrient).ToList(), options);
            await ImportInBestmix(nutrients.Where(nutr => NutrientTypeHelper.GetBX3Type(nutr.NutrValueType) == BestmixNutrientType.SumNutrient).ToList(), options);
            // This changes the caller's options object, so only the ratio pass runs with batching
            // off; the first two passes use the caller's setting, and the flag stays false after
            // this method returns.
            options.RunInBatches = false;
            await ImportInBestmix(nutrients.Where(nutr => NutrientTypeHelper.GetBX3Type(nutr.NutrValueType) == BestmixNutrientType.RatioNutrient).ToList(), options);
        }
    }
}
