/*
 * Reads alternative sets and their descriptions from SQL, links the descriptions to their sets by
 * parent id, then imports the sets. Both exports are started together and awaited with
 * Task.WhenAll, so the import runs only once both have succeeded.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3AlternativeSetDataMigrator : DataMigratorBase<AlternativeSet, BX3AlternativeSet>
{
	public BX3AlternativeSetDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<AlternativeSet> options)
	{
		var getAlternativeSetsTask = ExportFromSQL<BX3AlternativeSet>(BX3SQL.BX3AlternativeSet);
		var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3AlternativeSetDescription);

		await Task.WhenAll(getAlternativeSetsTask, getDescriptionsTask);

		// The task has already completed here, so this await just takes its result.
		var alternativeSets = await getAlternativeSetsTask;
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

		foreach (var alternativeSet in alternativeSets)
		{
			alternativeSet.Descriptions = descriptionsById.GetValueOrEmpty(alternativeSet.Id).ToList();
		}
		await ImportInBestmix(alternativeSets, options);
	}
}
