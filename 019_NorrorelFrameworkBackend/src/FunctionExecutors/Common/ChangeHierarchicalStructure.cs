/*
 * Applies a client-sent hierarchy layout through the repository for the executor entity's domain
 * type. It then reloads that entity and sends an update notification for it.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.Dtos;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;

using Norrorel.Framework.Backend.Repositories;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("ChangeHierarchicalStructure", false)]
public class ChangeHierarchicalStructure : FunctionExecutor<IHierarchical>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		List<HierarchicalDto> newStructure = args.Json.FromJson<List<HierarchicalDto>>();

		IHierarchicalRepository repo = GetRepository(NorrorelDomainType.GetByType(Entity.GetType())) as IHierarchicalRepository;

		// The as-cast gives null when the domain's repository does not implement
		// IHierarchicalRepository, and a missing or unparsable structure gives null too; both
		// cases are rejected before anything changes.
		if (repo is null || newStructure is null)
		{
			throw new NorrorelException(NorrorelExceptionCode.DomainException, "ApiFunction [ChangeHierarchicalStructure] only possible for Hierarchical Items and a valid given structure");
		}

		await repo.ChangeHierarchicalStructure(newStructure);

		// The entity is reloaded after the change with only always-available fields, enough to
		// build the list object sent in the notification.
		IDomainObject notifyEntity = await ((IEntityRepository)repo).GetById(((IDomainObject)Entity).Id, EntityFieldMode.OnlyAlwaysAvailableFields);
		BackendServices.NotificationApiProxy.SendEntityNotification(ServerContext, EntityAction.Update, notifyEntity.ConvertToListObject());

		return FunctionResponse.Ok();
	}
}
