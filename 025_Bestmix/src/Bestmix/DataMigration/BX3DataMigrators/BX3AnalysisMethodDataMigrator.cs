/*
 * Reads analysis methods and their descriptions from SQL, gives each method the descriptions whose
 * parent id matches its Id, then imports the methods. Both exports start before the combined
 * await; an exception from either ends the run before the import.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3AnalysisMethodDataMigrator : DataMigratorBase<AnalysisMethod, BX3AnalysisMethod>
{
	public BX3AnalysisMethodDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<AnalysisMethod> options)
	{
		var getAnalysisMethodsTask = ExportFromSQL<BX3AnalysisMethod>(BX3SQL.BX3AnalysisMethod);
		var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3AnalysisMethodDescription);

		await Task.WhenAll(getAnalysisMethodsTask, getDescriptionsTask);

		var analysisMethods = await getAnalysisMethodsTask;
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

		foreach (var analysisMethod in analysisMethods)
		{
			// ToList gives each method its own list; a method without descriptions gets an empty
			// one, never null.
			analysisMethod.Descriptions = descriptionsById.GetValueOrEmpty(analysisMethod.Id).ToList();
		}
		await ImportInBestmix(analysisMethods, options);
	}
}
