/*
 * Copies a stored entity, named by source id and domain type name, onto a target id. The copy is
 * made as a working copy with visualization requested. Exact and selective copying are chosen by
 * the JSON argument. Update permission on that domain type is checked first, and the copy returns
 * as JSON without client-hidden fields.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Backend.FunctionExecutors;
using Norrorel.Framework.Backend.Helpers;
using Norrorel.Framework.Backend.Interfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Serialization;
using System;


namespace Norrorel.Framework.Backend.FunctionExecutors.Common;

[ExecutesFunction("CreateCopyFromExistingEntity", false)]
public class CreateCopyFromExistingEntity : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// Json must be present: when it is null the conditional access yields null and reading
		// SourceEntityId throws NullReferenceException.
		CreateCopyFromExistingEntityArgument customArgs = args.Json?.FromJson<CreateCopyFromExistingEntityArgument>();
		int sourceEntityId = customArgs.SourceEntityId;
		NorrorelDomainType domainType = NorrorelDomainType.GetByName(customArgs.DomainTypeName);
		int targetEntityId = customArgs.TargetEntityId;
		bool isSelectiveCopy = customArgs.IsSelectiveCopy;
		bool exactCopy = customArgs.ExactCopy;

		BackendServices.ServerContext.Permissions.HasAccessCrudOrAccessFeature(domainType, EntityPermission.Update);

		CopyService copyHelper = new CopyService(BackendServices);
		// Unlike CreateCopyFromWorkingCopy, the source here is loaded by id, and createWorkingCopy
		// and needsVisualization are fixed to true rather than taken from the request.
		IDomainObject copy = await copyHelper.CreateCopy(
			sourceEntityId,
			domainType.DomainObjectType,
			exactCopy: exactCopy,
			needsVisualization: true,
			copyToId: targetEntityId,
			createWorkingCopy: true,
			isSelectiveCopy: isSelectiveCopy);

		return FunctionResponse.Ok(new FunctionArgument
		{
			Json = copy.ToJson(NorrorelJsonSettings.IgnoreDoNotSendToClientFields)
		});
	}



}
