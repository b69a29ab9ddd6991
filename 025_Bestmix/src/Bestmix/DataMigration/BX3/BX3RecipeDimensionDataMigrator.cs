/*
 * Reads recipe dimensions and compound compositions from SQL, attaches the compositions to each
 * dimension, then imports the dimensions. Both exports are started before awaiting; a failure in
 * either throws before the import.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3;

public class BX3RecipeDimensionDataMigrator : DataMigratorBase<RecipeDimension, BX3RecipeDimension>
{
	public BX3RecipeDimensionDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<RecipeDimension> options)
	{
		var getRecipeDimensionTask = ExportFromSQL<BX3RecipeDimension>(BX3SQL.BX3CompoundPeriod);
		var getCompositionTask = ExportFromSQL<BX3CompoundComposition>(BX3SQL.BX3CompoundCompositionDimension);

		await Task.WhenAll(getRecipeDimensionTask, getCompositionTask);

		var dimensions = await getRecipeDimensionTask;
		// Compositions are grouped by their own Id, not by a parent id, so a dimension gets every
		// composition sharing its Id, or an empty list.
		var compoundCompostionById = (await getCompositionTask).ToLookup(x => x.Id);

		foreach (var dimension in dimensions)
		{
			dimension.Compositions = compoundCompostionById.GetValueOrEmpty(dimension.Id).ToList();

		}
		await ImportInBestmix(dimensions, options);
	}
}
