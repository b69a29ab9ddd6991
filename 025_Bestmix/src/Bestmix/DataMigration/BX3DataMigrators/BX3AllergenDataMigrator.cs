/*
 * Reads allergens and their declaration descriptions from SQL, attaches each allergen's
 * descriptions to it, then imports the allergens. Both exports start before awaiting; if either
 * fails, the await throws and no import happens.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators;
public class BX3AllergenDataMigrator : DataMigratorBase<Allergen, BX3Allergen>
{
	public BX3AllergenDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<Allergen> options)
	{
		var getAllergensTask = ExportFromSQL<BX3Allergen>(BX3SQL.BX3Allergen);
		var getDescriptionsTask = ExportFromSQL<BX3DeclarationDescription>(BX3SQL.BX3AllergenDescription);

		await Task.WhenAll(getAllergensTask, getDescriptionsTask);

		var allergens = await getAllergensTask;
		// Descriptions with IdOfParent 4, 4 and 9 give allergen 4 both entries in source order and
		// allergen 5 an empty list.
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

		foreach (var allergen in allergens)
		{
			allergen.AllergenDescriptions = descriptionsById.GetValueOrEmpty(allergen.Id).ToList();
		}
		await ImportInBestmix(allergens, options);
	}
}
