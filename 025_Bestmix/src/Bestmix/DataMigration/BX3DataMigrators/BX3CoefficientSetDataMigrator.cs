/*
 * Runs three BX3 SQL queries in parallel: coefficient sets, their descriptions, and their values.
 * It then attaches descriptions by IdOfParent and values by Id to each set before importing the
 * sets. The values query is filtered by the settings' SourceCode.
 */
using Norrorel.Framework.Core;
using Bestmix.DataMigration;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.DataMigration.Helpers;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3CoefficientSetDataMigrator : DataMigratorBase<CoefficientSet, BX3CoefficientSet>
    {
        public BX3CoefficientSetDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<CoefficientSet> options)
        {
			var getCoefficientSetsTask = ExportFromSQL<BX3CoefficientSet>(BX3SQL.BX3CoefficientSet);
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3CoefficientSetDescription);
            var getCoefficientSetValuesTask = ExportFromSQL<BX3CoefficientSetValues>(BX3SQL.BX3CoefficientSetValues,
				x =>
				{
					// The @Code parameter comes from ImportSettings.SourceCode, so the values
					// fetched depend on that setting.
					x.Parameters.AddWithValue("@Code", ImportSettings.SourceCode);
				});

			await Task.WhenAll(getCoefficientSetsTask, getDescriptionsTask, getCoefficientSetValuesTask);

            var coefficientSets = await getCoefficientSetsTask;
            var descriptions = await getDescriptionsTask;
            var descriptionsById = descriptions.ToLookup(x => x.IdOfParent);
            var coefficientSetValues = await getCoefficientSetValuesTask;
			// Values are grouped by their own Id, which is compared with the set's Id below, while
			// descriptions use IdOfParent; several value rows for one set share a key.
			var coefficientSetValuesById = coefficientSetValues.ToLookup(x => x.Id);

			foreach (var cs in coefficientSets)
			{
				cs.Descriptions = descriptionsById.GetValueOrEmpty(cs.Id).ToList();
				cs.Values = coefficientSetValuesById.GetValueOrEmpty(cs.Id).ToList();
			}

			await ImportInBestmix(coefficientSets, options);
		}
    }
}
