/*
 * Copies the executor's own Entity onto a target id, with exact, selective and working-copy flags
 * taken from the JSON argument. Update permission is checked on the entity's mapped domain type.
 * The copy returns as JSON without client-hidden fields.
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

[ExecutesFunction("CreateCopyFromWorkingCopy", false)]
public class CreateCopyFromWorkingCopy : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		CreateCopyFromWorkingCopyArg customArg = args.Json.FromJson<CreateCopyFromWorkingCopyArg>();
		int targetEntityId = customArg.TargetEntityId;
		bool exactCopy = customArg.ExactCopy;
		bool isSelectiveCopy = customArg.IsSelectiveCopy;
		NorrorelDomainType domainType = Entity.GetMappedDomainType();
		// Visualization is fixed off here, whereas CreateCopyFromExistingEntity always requests
		// it.
		bool needsVisualization = false;
		bool createWorkingCopy = customArg.CreateWorkingCopy;

		BackendServices.ServerContext.Permissions.HasAccessCrudOrAccessFeature(domainType, EntityPermission.Update);

		CopyService copyHelper = new CopyService(BackendServices);
		// The in-memory Entity is the copy source, so unsaved changes on it are carried into the
		// copy instead of the stored state.
		IDomainObject copy = await copyHelper.CreateCopy(
			Entity,
			exactCopy: exactCopy,
			needsVisualization: needsVisualization,
			copyToId: targetEntityId,
			createWorkingCopy: createWorkingCopy,
			isSelectiveCopy: isSelectiveCopy);

		return FunctionResponse.Ok(new FunctionArgument
		{
			Json = copy.ToJson(NorrorelJsonSettings.IgnoreDoNotSendToClientFields)
		});
	}
}
