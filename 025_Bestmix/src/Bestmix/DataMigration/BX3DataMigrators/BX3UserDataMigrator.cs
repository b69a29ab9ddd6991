/*
 * Loads users and their descriptions from the BX3 database concurrently, attaches the descriptions
 * whose IdOfParent matches each user's Id, and imports the users into Bestmix.
 */
using Bestmix.Domain.DataMigration.BX3;
using Bestmix.Domain.DomainObjects;
using Bestmix.DataMigration.Helpers;
using Bestmix.DataMigration.Sql;

namespace Bestmix.DataMigration.BX3DataMigrators;

public class BX3UserDataMigrator(IDataMigrationSettings importSettings) : DataMigratorBase<User, BX3User>(importSettings)
{
    public override async Task DoDataMigration(IDataMigrationOptions<User> options)
    {
        var getUsersTask = ExportFromSQL<BX3User>(BX3SQL.BX3User);
        var getDescriptionsTask = ExportFromSQL<BX3Description>(BX3SQL.BX3UserDescription);

        await Task.WhenAll(getUsersTask, getDescriptionsTask);

        var users = await getUsersTask;
        var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

        foreach (var user in users)
        {
            // ToList gives each user its own list of matching descriptions rather than the shared
            // lookup grouping.
            user.Descriptions = descriptionsById.GetValueOrEmpty(user.Id).ToList();
        }

        await ImportInBestmix(users, options);
    }
}
