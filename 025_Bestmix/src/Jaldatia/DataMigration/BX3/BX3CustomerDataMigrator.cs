using Jaldatia.DataMigration.Helpers;
using Jaldatia.DataMigration.Sql;
using Jaldatia.Domain.DataMigration.BX3;
using Jaldatia.Domain.DomainObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Jaldatia.DataMigration.BX3;

public class BX3CustomerDataMigrator : DataMigratorBase<Customer, BX3Company>
{
	public BX3CustomerDataMigrator(IDataMigrationSettings importSettings) : base(importSettings)
	{
	}

	public override async Task DoDataMigration(IDataMigrationOptions<Customer> options)
	{
		// Both queries start before any await, so they run concurrently.
		var getCompaniesTask = ExportFromSQL<BX3Company>(BX3SQL.BX3Company);
		var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3CompanyDescription);

		await Task.WhenAll(getCompaniesTask, getDescriptionsTask);

		var customers = await getCompaniesTask;
		// Descriptions are grouped by IdOfParent and matched against each company's Id.
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

		foreach (var customer in customers)
		{
			// A company with no descriptions gets an empty list and is still imported.
			customer.Descriptions = descriptionsById.GetValueOrEmpty(customer.Id).ToList();

		}
		await ImportInJaldatia(customers, options);
	}
}
