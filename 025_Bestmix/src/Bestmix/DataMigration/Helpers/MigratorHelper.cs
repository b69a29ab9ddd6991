/*
 * Waits for already-started group and description exports, attaches each group's descriptions by
 * parent id and stamps every group with the given domain type name.
 */
using Bestmix.Domain.DataMigration.BX3;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.DataMigration.Helpers;

public static class MigratorHelper
{
	public static async Task<IList<BX3Group>> GetGroupData(string domainTypeName,
															  Task<List<BX3Group>> getGroupsTask,
															  Task<List<BX3Description>> getDescriptionsTask)
	{
		await Task.WhenAll(getGroupsTask, getDescriptionsTask);
		var groups = await getGroupsTask;
		var descriptionsById = (await getDescriptionsTask).ToLookup(x => x.IdOfParent);

		foreach (var group in groups)
		{
			group.Descriptions = descriptionsById.GetValueOrEmpty(group.Id).ToList();
			group.DomainTypeName = domainTypeName;
		}
		// Returns the same list it filled in; the groups are changed in place.
		return groups;
	}
}
