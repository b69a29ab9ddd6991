/*
 * Copies a stored entity, identified by id in Int and domain type name in String. It first checks
 * update permission on that type. It returns the copy as JSON without fields marked not to be sent
 * to the client.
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

[ExecutesFunction("CreateCopy", false)]
public class CreateCopy : FunctionExecutor<IDomainObject>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// Int must be set; Value on an empty nullable throws InvalidOperationException.
		int sourceEntityId = args.Int.Value;
		NorrorelDomainType sourceEntityType = NorrorelDomainType.GetByName(args.String);

		BackendServices.ServerContext.Permissions.HasAccessCrudOrAccessFeature(sourceEntityType, EntityPermission.Update);

		CopyService copyHelper = new CopyService(BackendServices);
		// Visualization is requested for the copy, unlike CreateCopyForSaveAs, which uses the
		// defaults.
		IDomainObject copy = await copyHelper.CreateCopy(sourceEntityId, sourceEntityType.DomainObjectType, needsVisualization: true);

		return FunctionResponse.Ok(new FunctionArgument
		{
			Json = copy.ToJson(NorrorelJsonSettings.IgnoreDoNotSendToClientFields)
		});
	}
}
