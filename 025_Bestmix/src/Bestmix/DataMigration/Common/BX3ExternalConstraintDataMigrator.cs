/*
 * Reads external ingredient constraints, their descriptions and their constraint terms from SQL,
 * attaches both kinds of child rows to each constraint, then imports the constraints. All three
 * exports are started before one combined await, so any failure throws before the import and the
 * order in which they finish does not matter.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.Common;

public class BX3ExternalConstraintDataMigrator : DataMigratorBase<ExternalConstraint, BX3ExternalIngredientConstraint>
{
	public BX3ExternalConstraintDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<ExternalConstraint> options)
	{
		var getExternalIngredientConstraintsTask = ExportFromSQL<BX3ExternalIngredientConstraint>(BX3SQL.BX3ExternalIngredientConstraint);
		var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3ExternalIngredientConstraintDescription);
		var getTermsTask = ExportFromSQL<BX3ExternalIngredientConstraintTerm>(BX3SQL.BX3ExternalIngredientConstraintValues);
		await Task.WhenAll(getExternalIngredientConstraintsTask, getDescriptionsTask, getTermsTask);
		var externalIngredientConstraints = await getExternalIngredientConstraintsTask;
		// Descriptions are matched on IdOfParent, but terms on their own Id; both must equal the
		// constraint's Id.
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);
		var termsById = (await getTermsTask).ToLookup(x => x.Id);
		foreach (var externalIngredientConstraint in externalIngredientConstraints)
		{
			externalIngredientConstraint.Descriptions = descriptionsById.GetValueOrEmpty(externalIngredientConstraint.Id).ToList();
			// With no matching terms the list is empty, not null.
			externalIngredientConstraint.Terms = termsById.GetValueOrEmpty(externalIngredientConstraint.Id).ToList();
		}
		await ImportInBestmix(externalIngredientConstraints, options);
	}
}
