/*
 * Loads coefficients and their descriptions concurrently from the BX3 SQL source, assigns each
 * coefficient the descriptions whose IdOfParent equals its Id, and imports the coefficients.
 */
using Norrorel.Framework.Core;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3CoefficientDataMigrator : DataMigratorBase<Coefficient, BX3Coefficient>
    {
        public BX3CoefficientDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

        public override async Task DoDataMigration(IDataMigrationOptions<Coefficient> options)
        {
            var getCoefficientsTask = ExportFromSQL<BX3Coefficient>(BX3SQL.BX3Coefficient);
            var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3CoefficientDescription);

            await Task.WhenAll(getCoefficientsTask, getDescriptionsTask);

            var coefficients = await getCoefficientsTask;
            var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

			// Each coefficient gets a fresh list copied from its group, so later changes to one
			// list do not affect the lookup.
			foreach (var claim in coefficients)
			{
				claim.Descriptions = descriptionsById.GetValueOrEmpty(claim.Id).ToList();
			}

			// The import runs only after every coefficient carries its descriptions.
			await ImportInBestmix(coefficients, options);
        }
    }
}
