/*
 * Reads companies and company descriptions from SQL, attaches each company's descriptions to it
 * and hands the companies to the import. Both exports are started before awaiting; if either
 * fails, the await throws and nothing is imported.
 */
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.BX3;

public class BX3CustomerDataMigrator : DataMigratorBase<Customer, BX3Company>
{
	public BX3CustomerDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<Customer> options)
	{
		var getCompaniesTask = ExportFromSQL<BX3Company>(BX3SQL.BX3Company);
		var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3CompanyDescription);

		await Task.WhenAll(getCompaniesTask, getDescriptionsTask);

		var customers = await getCompaniesTask;
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

		foreach (var customer in customers)
		{
			// Companies with no descriptions get an empty list rather than null.
			customer.Descriptions = descriptionsById.GetValueOrEmpty(customer.Id).ToList();

		}
		await ImportInBestmix(customers, options);
	}
}
