/*
 * Loads claims and their declaration descriptions concurrently from the BX3 SQL source, attaches
 * descriptions to each claim by matching IdOfParent to the claim's Id, and imports the claims.
 */
using Norrorel.Framework.Core;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;

namespace Bestmix.DataMigration.BX3DataMigrators
{
    public class BX3ClaimDataMigrator : DataMigratorBase<Claim, BX3Claim>
    {
        public BX3ClaimDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
        {
        }

		public override async Task DoDataMigration(IDataMigrationOptions<Claim> options)
		{
			var getClaimsTask = ExportFromSQL<BX3Claim>(BX3SQL.BX3Claim);
			var getDescriptionsTask = ExportFromSQL<BX3DeclarationDescription>(BX3SQL.BX3ClaimDescription);

			await Task.WhenAll(getClaimsTask, getDescriptionsTask);

			var claims = await getClaimsTask;
			var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

			foreach (var claim in claims)
			{
				// Descriptions are assigned to ClaimDescriptions; rows whose IdOfParent matches no
				// claim are never attached to anything.
				claim.ClaimDescriptions = descriptionsById.GetValueOrEmpty(claim.Id).ToList();
			}

			await ImportInBestmix(claims, options);
		}
	}
}
