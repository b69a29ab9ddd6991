/*
 * Migrates declaration ingredients from BX3 in one of two passes, chosen by the first option
 * switch. One pass fills per-ingredient values with their allergens and origins. The other fills
 * the ingredients' descriptions and alternative-set descriptions. The ingredient rows are read
 * first. The child queries of the chosen pass then run concurrently, are grouped into lookups, are
 * attached to each ingredient, and the ingredients go to the shared import.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3DeclarationIngredientDataMigrator : DataMigratorBase<DeclarationIngredient, BX3DeclarationIngredient>
    {
        public BX3DeclarationIngredientDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<DeclarationIngredient> options)
        {
            // When true, only the value tree is loaded and the description queries are not run.
            // When false, the value, allergen and origin queries are not run.
            var onlyValues = options.Switches[0];
            var declarationIngredients = await ExportFromSQL<BX3DeclarationIngredient>(BX3SQL.BX3DeclarationIngredient);
            if (onlyValues)
            {
                var getValuesTask = ExportFromSQL<BX3DeclarationValue>(BX3SQL.BX3DeclarationIngredientValues);
                var getAllergensTask = ExportFromSQL<BX3DeclarationAllergen>(BX3SQL.BX3DeclarationIngredientAllergen);
                // Origins are filtered by the first option code. A null code is sent as an empty
                // string rather than as a null parameter.
                var getOriginsTask = ExportFromSQL<BX3DeclarationOrigin>(BX3SQL.BX3DeclarationIngredientOrigin, x => x.Parameters.AddWithValue("@Code", options.Codes[0] ?? string.Empty));
                await Task.WhenAll(getValuesTask, getAllergensTask, getOriginsTask);
                var values = (await getValuesTask).ToLookup(x => x.Id);
                // Allergens and origins are keyed by an anonymous pair of Id and ParentId, which
                // compares by value. A row matches only when both fields are equal: a key of Id 5
                // with ParentId 2 does not match Id 5 with ParentId 3.
                var allergens = (await getAllergensTask).ToLookup(x => new { x.Id, x.ParentId });
                var origins = (await getOriginsTask).ToLookup(x => new { x.Id, x.ParentId });
                foreach (var declarationIngredient in declarationIngredients)
                {
                    declarationIngredient.DeclarationIngredientValues = values.GetValueOrEmpty(declarationIngredient.Id).ToList();
                    foreach (var value in declarationIngredient.DeclarationIngredientValues)
                    {
                        // The key is rebuilt with the same property names, Id and ParentId, so it
                        // is the same anonymous type as the lookup's keys. The ingredient's Id is
                        // combined with the value's ParentId.
                        value.Allergens = allergens.GetValueOrEmpty(new { declarationIngredient.Id, value.ParentId }).ToList();
                        value.Origins = origins.GetValueOrEmpty(new { declarationIngredient.Id, value.ParentId }).ToList();
                    }
                }
            }
            else
            {
                var getDescriptionsTask = ExportFromSQL<BX3DeclarationDescription>(BX3SQL.BX3DeclarationIngredientDescription.Replace("<descriptionsuffix>", "Decl"));
                var getAlternativeSetDescriptionsTask = ExportFromSQL<BX3AlternativeSetDeclarationDescription>(BX3SQL.BX3AlternativeSetDeclarationIngredientDescription);
                await Task.WhenAll(getDescriptionsTask, getAlternativeSetDescriptionsTask);
                var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
                var alternativeSetDescriptionsById = (await getAlternativeSetDescriptionsTask).ToLookup(x => x.IdOfParent);
                foreach (var declarationIngredient in declarationIngredients)
                {
                    // Descriptions are matched on IdOfParent against the ingredient's Id, the same
                    // join the category migrator uses.
                    declarationIngredient.DeclarationIngredientDescriptions = descriptionsById.GetValueOrEmpty(declarationIngredient.Id).ToList();
                    declarationIngredient.AlternativeSetDescriptions = alternativeSetDescriptionsById.GetValueOrEmpty(declarationIngredient.Id).ToList();
                }
            }
            await ImportInBestmix(declarationIngredients, options);
        }
    }
}
