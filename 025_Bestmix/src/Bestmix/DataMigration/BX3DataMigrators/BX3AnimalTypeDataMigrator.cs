/*
 * Reads animal types and their descriptions from the BX3 SQL source, attaches each type's
 * descriptions by parent id, and passes the result to ImportInBestmix. When the first option
 * switch is set, it also loads nutrient and ingredient swing rows, attaches them by id, and
 * imports only the types that have at least one swing. Otherwise every type is imported.
 */
using Norrorel.Framework.Core;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DataMigration.BX3;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3AnimalTypeDataMigrator : DataMigratorBase<AnimalType, BX3AnimalType>
    {
        public BX3AnimalTypeDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)

        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<AnimalType> options)
        {
            // Both base queries are started before the optional swing queries, so up to four reads
            // can be in flight at once.
            var getAnimalTypesTask = ExportFromSQL<BX3AnimalType>(BX3SQL.BX3AnimalType);
            var getDescriptionsTask =  ExportFromSQL<BX3Description>(BX3SQL.BX3AnimalTypeDescription);

            var swing = options.Switches[0];

            ILookup<long, BX3NutrientSwing>? nutrientSwingsById = null;
            ILookup<long, BX3IngredientSwing>? ingredientSwingsById = null;

            if (swing)
            {
                var getNutrientSwingsTask = ExportFromSQL<BX3NutrientSwing>(BX3SQL.BX3AnimalTypeNutrSwing);
                var getIngredientSwingsTask = ExportFromSQL<BX3IngredientSwing>(BX3SQL.BX3AnimalTypeIngSwing);

                await Task.WhenAll(getNutrientSwingsTask, getIngredientSwingsTask);

                // Swing rows are keyed by Id, which is matched below against the animal type's Id;
                // several rows with the same Id group under one key.
                nutrientSwingsById = (await getNutrientSwingsTask).ToLookup(x => x.Id);
                ingredientSwingsById = (await getIngredientSwingsTask).ToLookup(x => x.Id);
            }

            await Task.WhenAll(getAnimalTypesTask, getDescriptionsTask);

            var animalTypes = await getAnimalTypesTask;
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

            foreach (var at in animalTypes)
            {
                at.Descriptions = descriptionsById.GetValueOrEmpty(at.Id).ToList();

                if (swing)
                {
                    // The null-forgiving operators hold because both lookups are assigned in the
                    // earlier block whenever swing is true.
                    at.NutrientSwings = (nutrientSwingsById!.GetValueOrEmpty(at.Id)).ToList();
                    at.IngredientSwings = (ingredientSwingsById!.GetValueOrEmpty(at.Id)).ToList();
                }
            }

            if (swing)
            {
                // In this mode, types with neither nutrient nor ingredient swings are left out of
                // the import.
                var animalTypesWithSwings = animalTypes
                    .Where(x => x.NutrientSwings.Any() || x.IngredientSwings.Any())
                    .ToList();

                await ImportInBestmix(animalTypesWithSwings, options);
            }
            else
            {
                await ImportInBestmix(animalTypes, options);
            }
        }
    }
}
